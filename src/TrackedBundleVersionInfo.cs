/// <summary>
/// One released bundle version: its text ("1.0.12") and its place in the history. Versions
/// compare part by part as numbers, so "1.0.12" is newer than "1.0.7"; missing parts count as 0.
/// </summary>
public class TrackedBundleVersionInfo
{
    public readonly string version;
    /// <summary>
    /// The index plays no part in any comparison.
    /// </summary>
    public readonly int index;

    public TrackedBundleVersionInfo(string version, int index)
    {
        this.version = version;
        this.index = index;
    }

    /// <summary>
    /// Null counts as empty text, and any part that isn't an integer counts as 0, so "1.2" equals
    /// "1.2.0" and "1.10" is newer than "1.9" because 10 is greater than 9.
    /// </summary>
    private static int Compare(string a, string b)
    {
        string[] pa = (a ?? "").Split('.');
        string[] pb = (b ?? "").Split('.');
        for (int i = 0; i < System.Math.Max(pa.Length, pb.Length); i++)
        {
            int na = i < pa.Length && int.TryParse(pa[i], out na) ? na : 0;
            int nb = i < pb.Length && int.TryParse(pb[i], out nb) ? nb : 0;
            if (na != nb)
                return na.CompareTo(nb);
        }
        return 0;
    }

    /// <summary>
    /// Operators exist between two infos and between an info and a string on either side; a null
    /// info operand throws when its version is read.
    /// </summary>
    public static bool operator >=(TrackedBundleVersionInfo a, TrackedBundleVersionInfo b) { return Compare(a.version, b.version) >= 0; }
    public static bool operator <=(TrackedBundleVersionInfo a, TrackedBundleVersionInfo b) { return Compare(a.version, b.version) <= 0; }
    public static bool operator >(TrackedBundleVersionInfo a, string b) { return Compare(a.version, b) > 0; }
    public static bool operator <(TrackedBundleVersionInfo a, string b) { return Compare(a.version, b) < 0; }
    public static bool operator <=(string a, TrackedBundleVersionInfo b) { return Compare(a, b.version) <= 0; }
    public static bool operator >=(string a, TrackedBundleVersionInfo b) { return Compare(a, b.version) >= 0; }
}
