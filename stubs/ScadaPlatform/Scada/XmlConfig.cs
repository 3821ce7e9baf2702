// Stand-in for the base SCADA platform: a configuration kept as an XML file.
using System.Xml;
using Scada.Lang;
using Scada.Storages;

namespace Scada.Config
{
    /// <summary>
    /// A configuration kept as an XML file, read from a file or from the configuration storage.
    /// </summary>
    public abstract class XmlConfig
    {
        protected virtual string RootElementName => GetType().Name;

        /// <summary>
        /// Replaces the configuration with the root element's.
        /// </summary>
        protected abstract void LoadFromXml(XmlElement rootElem);

        protected virtual void SaveToXml(XmlElement rootElem) =>
            throw new NotSupportedException(GetType().Name + " is not saved.");

        public bool Load(string fileName, out string errMsg) =>
            Load(() => File.ReadAllText(fileName), fileName, out errMsg);

        public bool Load(IStorage storage, string fileName, out string errMsg) =>
            Load(() => storage.ReadText(DataCategory.Config, fileName), fileName, out errMsg);

        private bool Load(Func<string> readText, string fileName, out string errMsg)
        {
            try
            {
                XmlDocument xmlDoc = new();
                xmlDoc.LoadXml(readText());
                LoadFromXml(xmlDoc.DocumentElement);
                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ScadaUtils.BuildErrorMessage(ex, CommonPhrases.LoadConfigError, fileName);
                return false;
            }
        }

        public bool Save(string fileName, out string errMsg)
        {
            try
            {
                XmlDocument xmlDoc = new();
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement rootElem = xmlDoc.CreateElement(RootElementName);
                xmlDoc.AppendChild(rootElem);
                SaveToXml(rootElem);
                xmlDoc.Save(fileName);
                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ScadaUtils.BuildErrorMessage(ex, CommonPhrases.SaveConfigError, fileName);
                return false;
            }
        }

        /// <summary>
        /// Appends a child element to the element and returns it.
        /// </summary>
        protected static XmlElement AppendElem(XmlElement parentElem, string name)
        {
            XmlElement elem = parentElem.OwnerDocument.CreateElement(name);
            parentElem.AppendChild(elem);
            return elem;
        }
    }
}
