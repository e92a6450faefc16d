/*
 * Categories a described file can fall into, with Unknown otherwise.
 */
#region IMPORTS


#endregion

namespace syneRia.Modules.PluginManager.MetaData
{
    public enum FileType { Executable, Library, Documentation, Configuration, Unknown }
}
