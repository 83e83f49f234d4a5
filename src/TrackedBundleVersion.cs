/*
 * Records build versions as static entries and keeps a single shared instance whose history lists
 * them in order and ends with the current one. C# runs static initializers in the order they
 * appear in the text, so Instance, which is declared after every version field, sees them all set
 * when its constructor fills history. If it were moved above them, history would receive nulls.
 * The Android version code is a constant, independent of these entries.
 */
using System.Collections;

public class TrackedBundleVersion
{
    public static readonly string bundleIdentifier = "unity.garderio.deru";

    /// <summary>
    /// The second argument counts up from 0 in declaration order and matches each entry's position
    /// in history.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_0_8_1 = new TrackedBundleVersionInfo("0.8.1", 0);
    public static readonly TrackedBundleVersionInfo Version_0_9_0 = new TrackedBundleVersionInfo("0.9.0", 1);
    public static readonly TrackedBundleVersionInfo Version_0_9_1 = new TrackedBundleVersionInfo("0.9.1", 2);
    public static readonly TrackedBundleVersionInfo Version_0_9_3 = new TrackedBundleVersionInfo("0.9.3", 3);
    public static readonly TrackedBundleVersionInfo Version_0_9_5 = new TrackedBundleVersionInfo("0.9.5", 4);
    public static readonly TrackedBundleVersionInfo Version_1_0_0 = new TrackedBundleVersionInfo("1.0.0", 5);
    public static readonly TrackedBundleVersionInfo Version_1_0_1 = new TrackedBundleVersionInfo("1.0.1", 6);
    public static readonly TrackedBundleVersionInfo Version_1_0_2 = new TrackedBundleVersionInfo("1.0.2", 7);
    public static readonly TrackedBundleVersionInfo Version_1_0_3 = new TrackedBundleVersionInfo("1.0.3", 8);
    public static readonly TrackedBundleVersionInfo Version_1_0_4 = new TrackedBundleVersionInfo("1.0.4", 9);
    public static readonly TrackedBundleVersionInfo Version_1_0_5 = new TrackedBundleVersionInfo("1.0.5", 10);
    public static readonly TrackedBundleVersionInfo Version_1_0_6 = new TrackedBundleVersionInfo("1.0.6", 11);
    public static readonly TrackedBundleVersionInfo Version_1_0_7 = new TrackedBundleVersionInfo("1.0.7", 12);
    public static readonly TrackedBundleVersionInfo Version_1_0_8 = new TrackedBundleVersionInfo("1.0.8", 13);
    public static readonly TrackedBundleVersionInfo Version_1_0_9 = new TrackedBundleVersionInfo("1.0.9", 14);
    public static readonly TrackedBundleVersionInfo Version_1_0_10 = new TrackedBundleVersionInfo("1.0.10", 15);
    public static readonly TrackedBundleVersionInfo Version_1_0_11 = new TrackedBundleVersionInfo("1.0.11", 16);
    public static readonly TrackedBundleVersionInfo Version_1_0_12 = new TrackedBundleVersionInfo("1.0.12", 17);

    public static readonly TrackedBundleVersion Instance = new TrackedBundleVersion();

    /// <summary>
    /// Reads through the shared Instance, so changing Instance.current changes what Current
    /// returns.
    /// </summary>
    public static TrackedBundleVersionInfo Current
    {
        get { return Instance.current; }
    }

    public static int CurrentAndroidBundleVersionCode
    {
        get { return 1; }
    }

    public ArrayList history = new ArrayList();

    /// <summary>
    /// Field initializers run before the constructor body, so history's last entry is whatever
    /// value current holds here.
    /// </summary>
    public TrackedBundleVersionInfo current = Version_1_0_12;

    public TrackedBundleVersion()
    {
        history.Add(Version_0_8_1);
        history.Add(Version_0_9_0);
        history.Add(Version_0_9_1);
        history.Add(Version_0_9_3);
        history.Add(Version_0_9_5);
        history.Add(Version_1_0_0);
        history.Add(Version_1_0_1);
        history.Add(Version_1_0_2);
        history.Add(Version_1_0_3);
        history.Add(Version_1_0_4);
        history.Add(Version_1_0_5);
        history.Add(Version_1_0_6);
        history.Add(Version_1_0_7);
        history.Add(Version_1_0_8);
        history.Add(Version_1_0_9);
        history.Add(Version_1_0_10);
        history.Add(Version_1_0_11);
        history.Add(current);
    }
}
