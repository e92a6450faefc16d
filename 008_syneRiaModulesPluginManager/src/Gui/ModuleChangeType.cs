/*
 * Kinds of change a module can get in the configuration panel.
 */
#region IMPORTS


#endregion

namespace syneRia.Modules.PluginManager.Gui
{
    public enum ModuleChangeType { Add, Load, Unload, None };
}
