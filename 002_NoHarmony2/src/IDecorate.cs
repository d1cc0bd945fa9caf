/*
 * Defines one contract: implementers receive a TaleWorlds GameModel through SetDecorated.
 */
using TaleWorlds.Core;

namespace NoHarmony2
{
    public interface IDecorate
    {
        void SetDecorated(GameModel decorated);
    }
}
