/*
 * Whether a file is executed after an auto-update or not.
 */
#region IMPORTS


#endregion

namespace syneRia.Modules.PluginManager.MetaData
{
    public enum FilePostAutoUpdateAction { Execute, None }
}
