/*
 * Keeps a small XML file in the Warranty folder under the local application data directory. The
 * static constructor sets the path and tries to create the folder. CreateFile replaces the file
 * with a skeleton that holds empty overall warranty and contract end-date elements, then grants
 * built-in Users full control. UpdateFile loads the file, sets the text of one element and saves
 * it, so the file and that element must already exist. Both public methods catch every exception
 * and log its message only in debug mode.
 */
using System;
using System.IO;
using System.Xml;
using IXVEVO.SupportFramework.Common.Utilities;

using System.Security.AccessControl;
using System.Security.Principal;



namespace BRIVAZA
{
    internal class EntitlementXml
    {
        static private string fileFullName;

        static EntitlementXml()
        {
            string localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            try
            {
                // Creates the Warranty folder the file lives in; any error here is ignored.
                System.IO.Directory.CreateDirectory(localAppDataPath + "\\MellaDor\\HP Support Framework\\Warranty");
            }
            catch { }
             // The path is set even if the folder could not be created; the failure then appears
             // as a logged exception in CreateFile or UpdateFile.
             fileFullName = localAppDataPath + "\\MellaDor\\HP Support Framework\\Warranty\\Entitlement.xml";
            
        }

        internal void AddFileSecurity(string fileFullName)
        {
            FileInfo myFile = new FileInfo(fileFullName);
            SecurityIdentifier users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

            FileSecurity fSecurity = myFile.GetAccessControl();
            // The rule is added to the file's current access list, so the entries already there
            // are kept.
            fSecurity.AddAccessRule(new FileSystemAccessRule(users, FileSystemRights.FullControl, AccessControlType.Allow));
            myFile.SetAccessControl(fSecurity);
        }

        public void CreateFile()
        {
            try
            {
                if (File.Exists(fileFullName))
                {
                    File.Delete(fileFullName);
                }

                string configuration =
                    "<EsReply><CombinedUnitEntitlement>" + Environment.NewLine +
                    "<OverallWarrantyEndDate></OverallWarrantyEndDate>" + Environment.NewLine +
                    "<OverallContractEndDate></OverallContractEndDate>" + Environment.NewLine +
                    "</CombinedUnitEntitlement></EsReply>";
                File.WriteAllText(fileFullName, configuration, System.Text.Encoding.UTF8);

                AddFileSecurity(fileFullName);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage(ex.Message);
            }
        }


        public void UpdateFile(string nodeName, string value)
        {

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileFullName);

                // nodeName is an XPath relative to the root EsReply element, such as
                // "CombinedUnitEntitlement/OverallWarrantyEndDate". If it matches nothing, mNode
                // is null, the next line throws, and the file is not saved.
                XmlNode mNode = doc.DocumentElement.SelectSingleNode(nodeName);
                mNode.InnerText = value;

                doc.Save(fileFullName);

            }
            catch(Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage(ex.Message);
            }
        }
    }


}
