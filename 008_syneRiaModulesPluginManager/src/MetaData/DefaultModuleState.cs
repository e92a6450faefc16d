/*
 * A profile's default for a module; Enabled and Unknown allow startup loading.
 */
#region IMPORTS


#endregion

namespace syneRia.Modules.PluginManager.MetaData
{
    public enum DefaultModuleState { Enabled, Disabled, Unknown };
}
