/*
 * The shared kinds the widgets are configured with: the icon a button, tab, card or ribbon control
 * shows, the look of an AnimatedButton, and the tone of a ToneBadge notice.
 */
namespace App.Widgets;

/// <summary>
/// Icons drawn at run time by IconRenderer. Logo comes first, so default(IconKind), the ribbon's
/// fallback for an unknown control id, is the add-in's own mark.
/// </summary>
internal enum IconKind
{
    Logo,
    About,
    Activate,
    Add,
    AddPad,
    Alert,
    Check,
    Clean,
    Confirm,
    Copy,
    Delete,
    Document,
    Edit,
    Expand,
    Export,
    Folder,
    Grid,
    Group,
    Home,
    Info,
    License,
    Link,
    List,
    Merge,
    Open,
    Panel,
    Paste,
    Reload,
    Rename,
    Reset,
    Settings,
    Theme,
    Tools,
    Workspace,
}

/// <summary>
/// Primary is the filled green button, Secondary the bordered white one, Ghost a borderless green
/// text button and Danger the bordered button with red text.
/// </summary>
internal enum ButtonVariant
{
    Primary,
    Secondary,
    Ghost,
    Danger,
}

/// <summary>
/// Neutral is the default notice; Success paints like it.
/// </summary>
internal enum Tone
{
    Neutral,
    Primary,
    Success,
    Info,
    Warning,
    Danger,
}
