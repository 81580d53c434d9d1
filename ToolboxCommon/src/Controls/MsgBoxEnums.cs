/*
 * The lowercase and alternative names are aliases with the same value, so MsgBoxButton.Ok ==
 * MsgBoxButton.OK. Only cancel is a distinct third button choice.
 */
namespace ToolboxCommon.Controls
{
    public enum MsgBoxButton
    {
        OK,
        Ok = OK,
        YesNo,
        yesno = YesNo,
        cancel,
    }

    public enum MsgBoxImage
    {
        None,
        Warning,
        warning = Warning,
        Exclamation = Warning,
        Error,
        Question,
        Information,
        Info = Information,
    }

    public enum MsgBoxResult
    {
        None,
        OK,
        Cancel,
        Yes,
        YES = Yes,
        No,
        no = No,
    }
}
