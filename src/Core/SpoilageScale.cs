/*
 * Scales the game's food decay by the chosen spoilage speed.
 */
namespace GameRules.Core;

public static class SpoilageScale
{
    /// <summary>The game's decay scale times the speed: 0.5 spoils half as fast; 1 leaves it as it is.</summary>
    public static float Apply(float gameScale, float speed) => speed == 1f ? gameScale : gameScale * speed;
}
