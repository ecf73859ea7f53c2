namespace Dralevio.Common.Security
{
    /// <summary>
    /// Integrity level of a token, ordered by trust: the code compares levels with &lt; and &gt;=.
    /// PastMedium and PointMedium are Medium variants with the Medium RID. Unknown ranks above
    /// the known levels, so a token of unknown level is restricted rather than copied as it is;
    /// Original (keep the token's own level) ranks highest.
    /// </summary>
    public enum e_IntegrityLevel
    {
        Untrusted = 0,
        Low,
        PastMedium,
        Medium,
        PointMedium,
        High,
        System,
        ProtectedProcess,
        Unknown,
        Original
    }
}
