/*
 * Resource kinds that a pack conversion receives or gives. Ammo stands for standard and special
 * given together.
 */
namespace Expansions.Information.PackConverter;

public enum ResourceType
{
    Ammo,
    Tool,
    Standard,
    Special,
    Health,
    Disinfect
}
