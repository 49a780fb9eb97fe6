/*
 * Declares profiling stages and begin/end flags with static report, reset, flush and init methods;
 * all four bodies are empty, so calls to them have no effect.
 */
using UnityEngine;

public static class ProfileReport
{
    public enum ProfileFlag
    {
        Begin,
        End,
        Total
    }
    public enum ProfileType
    {
        ApplicationManagerAwake,
        PreDownload,
        Decompress,
        DownloadChapter,
        ExtractAssetFromBundle,
        TargetToInstatiate,
        Total
    }

    public static void Reset()
    {
    }

    /// <summary>
    /// Accepts the stage, flag and id but ignores all three.
    /// </summary>
    public static void Report(ProfileReport.ProfileType type, ProfileReport.ProfileFlag flag, string id)
    {
        
    }

    private static void Flush()
    {
    }

    private static void Init()
    {
        
    }
}
