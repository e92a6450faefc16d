/*
 * Ways a file's version can be compared, or None for none.
 */
#region IMPORTS


#endregion

namespace syneRia.Modules.PluginManager.MetaData
{
    public enum FileVersionCheckType { VersionNumber, XmlVersionNumber, Md5, None }
}
