using System;

namespace Mivolix.Action
{
    /// <summary>
    /// Creates the setting form and the runner dialog of a plug-in (class
    /// Mivolix.Action.SettingUIFactory of the module named ExtUIModule in the .adi file).
    /// </summary>
    public interface IActionSettingUIFactory
    {
        IActionSettingUI Create(Guid typeId);

        IActionRunnerUI CreateRunnerUI(Guid typeId);
    }

    /// <summary>
    /// Creates the setting control of a plug-in (Mivolix.Action.SettingUIFactory2, ExtUIModule2).
    /// </summary>
    public interface IActionSettingUIFactory2
    {
        IActionSettingUI2 Create(Guid typeId);
    }

    /// <summary>
    /// Creates the setting control of a plug-in (Mivolix.Action.SettingUIFactory3, ExtUIModule3).
    /// </summary>
    public interface IActionSettingUIFactory3
    {
        IActionSettingUI3 Create(Guid typeId);
    }

    /// <summary>
    /// A setting form of a plug-in; the host only hands it on.
    /// </summary>
    public interface IActionSettingUI
    {
    }

    /// <summary>
    /// A setting control of a plug-in; the host only hands it on.
    /// </summary>
    public interface IActionSettingUI2
    {
    }

    /// <summary>
    /// A setting control of a plug-in; the host only hands it on.
    /// </summary>
    public interface IActionSettingUI3
    {
    }
}
