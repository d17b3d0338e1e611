namespace PsfTooling
{
    // result of performing an action
    public enum ActionResults
    {
        /// <summary>
        /// OK is the default value, so an uninitialised result reads as success.
        /// </summary>
        OK,
        Error,
        Skipped,
        NotPerformed
    }

    // kind of action performed on the package
    public enum ActionTypes
    {
        /// <summary>
        /// Members carry implicit values from zero in this order, so inserting a member shifts
        /// every later value.
        /// </summary>
        JsonConfigAdded,
        FileAdded,
        FileModified,
        FileRemoved,
        FtaModified,
        IconInjected,
        ProgIdModified,
        RegisteredAppAddedToFTA,
        StartingScriptWrapperAdded,
        EnvironmentVariableAdded,
        StartMenuCmdScriptWrapperAdded,
        StartMenuShellLaunchWrapperScriptAdded
    }

    // how a verb is to be modified
    internal enum VerbModification
    {
        /// <summary>
        /// DoNothing is zero and so is the default for an unset field.
        /// </summary>
        DoNothing,
        NewReplacement,
        ReplaceUsingOld
    }
}
