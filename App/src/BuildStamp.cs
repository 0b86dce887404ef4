using System;

/// <summary>
/// Stores a description with a size and a payload.
/// </summary>
public sealed class BuildStamp
{
    /// <summary>
    /// Contains the operating system this application is running on.
    /// </summary>
    private static string osPrefix;

    /// <summary>
    /// The default size.
    /// </summary>
    private static int defaultSize;

    /// <summary>
    /// The default payload.
    /// </summary>
    private static byte[] defaultPayload;

    /// <summary>
    /// The size of this stamp.
    /// </summary>
    private int size;

    /// <summary>
    /// The description.
    /// </summary>
    private string description;

    /// <summary>
    /// The payload.
    /// </summary>
    private byte[] payload;

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildStamp"/> class.
    /// Ensures that the specified parameters are assigned to the respective members.
    /// </summary>
    /// <param name="budDescription">The description.</param>
    /// <param name="budVersion">The size.</param>
    /// <param name="budSnapshot">The payload.</param>
    /// <remarks>This method does not check arguments for being null.</remarks>
    public BuildStamp(string budDescription, int budVersion, byte[] budSnapshot)
    {
        this.description = budDescription;
        this.size = budVersion;
        this.payload = budSnapshot;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildStamp"/> class.
    /// Ensures that the specified parameters are assigned to the respective members.
    /// </summary>
    /// <param name="budDescription">The description.</param>
    /// <remarks>This method does not check arguments for being null.</remarks>
    public BuildStamp(string budDescription)
    {
        this.description = budDescription;
        // Instances from this constructor share the static default payload array, so changing one
        // stamp's payload changes the others.
        this.size = BuildStamp.defaultSize;
        this.payload = BuildStamp.defaultPayload;
    }

    /// <summary>
    /// Initializes static members of the <see cref="BuildStamp"/> class.
    /// </summary>
    static BuildStamp()
    {
        // The static constructor runs before the first stamp exists, so the platform prefix is
        // fixed once per process.
        BuildStamp.osPrefix = ResourceStrings4.GetString(-194556863) + Environment.OSVersion.Platform.ToString() + ResourceStrings4.GetString(-194556825);
        // The default size is 256 unless a caller gives another.
        BuildStamp.defaultSize = 256;
        BuildStamp.defaultPayload = new byte[] { 73, 77 };
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    public string Description
    {
        get
        {
            return this.description;
        }
    }

    /// <summary>
    /// Gets the payload.
    /// </summary>
    /// <returns>The payload.</returns>
    public byte[] GetPayload()
    {
        return this.payload;
    }

    /// <summary>
    /// Gets the size.
    /// </summary>
    /// <returns>The size.</returns>
    public int GetSize()
    {
        return this.size;
    }

    /// <summary>
    /// Creates a stamp for the current platform and time.
    /// </summary>
    /// <returns>A stamp.</returns>
    public static BuildStamp Create()
    {
        var budData = BuildStamp.osPrefix;
        // Local time is used, so stamps made on machines in different time zones are not directly
        // comparable.
        var budNow = DateTime.Now.ToString(ResourceStrings4.GetString(-194556788));
        // Stamps made here also share the default payload array.
        var budSnapshot = new BuildStamp(budData + budNow, BuildStamp.defaultSize, BuildStamp.defaultPayload);
        return budSnapshot;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        // Only the first two payload bytes are shown, each read as one character; a payload
        // shorter than two bytes throws.
        var budBuilder = new char[]
        {
            (char)this.payload[0],
            (char)this.payload[1]
        };
        return ResourceStrings4.GetString(-194556796) + this.description + ResourceStrings4.GetString(-194556754) + this.size.ToString(ResourceStrings4.GetString(-194556750)) + ResourceStrings4.GetString(-194556724) + budBuilder[0].ToString() + budBuilder[1].ToString() + ResourceStrings4.GetString(-194556714);
    }
}
