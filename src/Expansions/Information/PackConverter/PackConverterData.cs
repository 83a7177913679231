/*
 * Holds per-level resource conversion settings for one level layout. Each LevelData pairs a Level
 * with a list of conversions, and each conversion names a received resource, a target resource and
 * a float Value. The static Template shows the shape with one entry. At Level 0, Ammo maps to Tool
 * at 0.5. At Level 10, Standard and Special each map to Tool at 0.25, and Health maps to Disinfect
 * at 1.0. These classes only carry data and do no checking.
 */
using System.Collections.Generic;

namespace Expansions.Information.PackConverter;

public class PackConverterData
{
    public string DebugName { get; set; } = string.Empty;
    public int LevelLayoutID { get; set; }
    public List<LevelData> DataChanges { get; set; } = new();

    public class LevelData
    {
        public int Level { get; set; }
        public List<ConversionData> Conversions { get; set; } = new();

        public class ConversionData
        {
            public ResourceType ReceiveType { get; set; }
            public ResourceType ConvertType { get; set; }
            /// <summary>
            /// There is no range check here; the template uses 0.25, 0.5 and 1.0.
            /// </summary>
            public float Value { get; set; }
        }
    }

    /// <summary>
    /// The template leaves LevelLayoutID at its default of 0 and DebugName marks it as the
    /// template.
    /// </summary>
    public static readonly PackConverterData[] Template = new[]
    {
        new PackConverterData
        {
            DebugName = "Template",
            DataChanges = new List<LevelData>
            {
                new() // Default
                {
                    Level = 0,
                    Conversions = new List<LevelData.ConversionData>
                    {
                        new()
                        {
                            ReceiveType = ResourceType.Ammo,
                            ConvertType = ResourceType.Tool,
                            Value = 0.5f
                        }
                    }
                },
                new()
                {
                    Level = 10,
                    Conversions = new List<LevelData.ConversionData>
                    {
                        new()
                        {
                            ReceiveType = ResourceType.Standard,
                            ConvertType = ResourceType.Tool,
                            Value = 0.25f
                        },
                        new()
                        {
                            ReceiveType = ResourceType.Special,
                            ConvertType = ResourceType.Tool,
                            Value = 0.25f
                        },
                        new()
                        {
                            ReceiveType = ResourceType.Health,
                            ConvertType = ResourceType.Disinfect,
                            Value = 1.0f
                        }
                    }
                }
            }
        }
    };
}
