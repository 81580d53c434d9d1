namespace ToolboxCommon
{
    /// <summary>
    /// The ids of a tool's panels. Every tool shares one id space: a custom main panel may also
    /// use a raw number such as 5. Tools spell the shared panels differently; each spelling
    /// points at one value.
    /// </summary>
    public enum PanelTypes
    {
        None = -1,
        NoAny = None,
        Unknown = None,
        Invalid = None,
        Undefined = None,
        All = None,
        COUNT = None,

        Main = 0,
        main = Main,
        Verify = Main,
        DropPanel = Main,
        dropTab = Main,
        Transform = Main,
        Preview = Main,
        Tracker = Main,
        Window0 = Main,

        Progress = 1,
        progressTab = Progress,
        encryption = Progress,
        Window1 = Progress,

        About = 2,
        about = About,
        aboutTab = About,
        AboutWindow = About,
        PAGE_TYPE_INFO = About,
        Window2 = About,

        Preferences = 3,
        Preference = Preferences,
        preferences = Preferences,
        Prefs = Preferences,
        prefTab = Preferences,
        PAGE_TYPE_PREFERENCES = Preferences,
        Settings = Preferences,
        Window3 = Preferences,
    }

    /// <summary>
    /// How a tool was launched, worked out from its arguments (<see cref="ToolboxApplication.GetStateToolTypeFromArgs"/>).
    /// </summary>
    public enum ApplicationType
    {
        Main = 0,
        Normal = Main,
        MAIN = Main,
        APP_TYPE_NOT_DISTURB = Main,
        Default = Main,
        StateToolType = Main,

        About = 1,
        AboutState = About,
        APP_TYPE_INFO = About,
        ABOUT = About,
        AboutType = About,
        LicenseRegistration = About,

        Preferences = 2,
        PrefsState = Preferences,
        PREFERENCES = Preferences,
        APP_TYPE_PREFERENCES = Preferences,
        PreferenceType = Preferences,

        RunByAutoState = 3,
        /// <summary>EnergySaver's names for its About and Preferences launches.</summary>
        ACTIVATOR = About,
        MODIFIER = Preferences,
    }

    /// <summary>
    /// The state a tool reports to the toolbox agent. Tools name the same active and inactive
    /// reports in their own words; each word points at one value.
    /// </summary>
    public enum ToolStates
    {
        Inactive = 0,
        Off = Inactive,
        off = Inactive,
        State_Off = Inactive,
        Stopped = Inactive,
        Idle = Inactive,
        Closed = Inactive,
        NoWindowOpen = Inactive,
        NotRunning = Inactive,
        Ready = Inactive,
        Normal = Inactive,

        Active = 1,
        On = Active,
        on = Active,
        State_On = Active,
        Running = Active,
        Busy = Active,
        Working = Active,
        HasWindowOpen = Active,
        Available = Active,

        Initializing = 2,
        Pending = 3,
        Unavailable = 4,
        OnInAllSessions = 5,
    }

    /// <summary>Which agent request a tool waits for before it exits.</summary>
    public enum WaitHandlersType
    {
        Exit,
        exit = Exit,
        TurnOff,
        turnOff = TurnOff,
    }
}
