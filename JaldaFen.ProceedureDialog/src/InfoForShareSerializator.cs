/*
 * Converts an InfoForShare settings object to an XML file and back. SerializeObject first creates
 * the file holding only an XML declaration, then builds one InfoForShare element in memory and
 * appends its text to the same file. DeSerializeObject loads that root element and fills a new
 * InfoForShare by matching each child element's name. Null strings are written as empty elements
 * and read back as null, and lists carry a Count attribute that is -1 for null. The two passwords
 * are XORed with keys built from the matching login and then Base64 encoded. Both methods log a
 * timestamped start message through LogSystem.LogSystemObject before doing anything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System.IO;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Holds no state; each call works only on its arguments and the file at the given path.
    /// DeSerializeObject expects a file laid out the way SerializeObject writes it.
    /// </summary>
    public static class InfoForShareSerializator
    {
        /// <summary>
        /// Writes every InfoForShare field as a child element of a single root, in a fixed order.
        /// The reader does not rely on that order, since it dispatches on element names. Any
        /// existing file at XMLPath is replaced, not merged.
        /// </summary>
        public static void SerializeObject(String XMLPath, InfoForShare objectToSerialize)
        {
            // The log line is the short date, a tab, the long time, a tab, then the text, the same
            // layout used at the start of DeSerializeObject.
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to serialize config XML data");

            // XmlWriter.Create opens XMLPath for writing and truncates any existing content, so
            // the file starts empty before the declaration is written.
            XmlWriter XMLStructureToCreate = XmlWriter.Create(XMLPath);
            // Disposing the writer at the end of this block flushes and closes the file after only
            // the XML declaration is written. The file has to be released before the StreamWriter
            // further down reopens the same path to append.
            using (XMLStructureToCreate)
            {
                XMLStructureToCreate.WriteStartDocument();
            }
            // The whole body is built as an XElement in memory and written only once every field
            // has been added, so an exception while building leaves the file holding just the
            // declaration.
            XElement rootElement = new XElement("InfoForShare");
            // bool values go out through ToString as "True" or "False", which bool.Parse in
            // DeSerializeObject accepts back.
            rootElement.Add(new XElement("IsFirstCurrentUserSelected", objectToSerialize.IsFirstCurrentUserSelected.ToString()));
            rootElement.Add(new XElement("IsSecondCurrentUserSelected", objectToSerialize.IsSecondCurrentUserSelected.ToString()));
            rootElement.Add(new XElement("IsNewDestinationListShouldBeCreated", objectToSerialize.IsNewDestinationListShouldBeCreated.ToString()));
            // Each nullable string follows the same pattern: a null becomes an empty element,
            // which DeSerializeObject maps back to null. The element is written in both branches,
            // so the reader always finds it.
            if (objectToSerialize.FilePath != null)
            {
                rootElement.Add(new XElement("FilePath", objectToSerialize.FilePath.ToString()));
            }
            else
            {
                rootElement.Add(new XElement("FilePath", ""));
            }
            if (objectToSerialize.DirectoryForShare != null)
            {
                rootElement.Add(new XElement("DirectoryForShare", objectToSerialize.DirectoryForShare.ToString()));
            }
            else
            {
                rootElement.Add(new XElement("DirectoryForShare", ""));
            }
            if (objectToSerialize.SourceListName != null)
            {
                rootElement.Add(new XElement("SourceListName", objectToSerialize.SourceListName.ToString()));
            }
            else
            {
                rootElement.Add(new XElement("SourceListName", ""));
            }
            if (objectToSerialize.TargetListName != null)
            {
                rootElement.Add(new XElement("TargetListName", objectToSerialize.TargetListName.ToString()));
            }
            else
            {
                rootElement.Add(new XElement("TargetListName", ""));
            }
            if (objectToSerialize.FirstSiteUrl != null)
            {
                rootElement.Add(new XElement("FirstSiteUrl", objectToSerialize.FirstSiteUrl.ToString()));
            }
            else
            {
                rootElement.Add(new XElement("FirstSiteUrl", ""));
            }
            if (objectToSerialize.FirstUserLogin != null)
            {
                rootElement.Add(new XElement("FirstUserLogin", objectToSerialize.FirstUserLogin.ToString()));
            }
            else
            {
                rootElement.Add(new XElement("FirstUserLogin", ""));
            }
            // Masks the first password. Each character is XORed first with a key made of
            // FirstUserLogin plus '&', then with the reversed login plus '|', and each key repeats
            // once the index passes its length. XOR undoes itself, so DeSerializeObject runs the
            // same two passes with the stored login to recover the password.
            if (objectToSerialize.FirstUserPass != null)
            {
                char[] FirstUserPassArrayOfChars = objectToSerialize.FirstUserPass.ToCharArray();
                // Concatenating a null login with '&' yields just "&", so this key always has at
                // least one character and the modulo below never divides by zero.
                string FirstUserLoginForXOR = objectToSerialize.FirstUserLogin + '&';
                // The ?? "" guard lets the reversal run on a null login; the reversed key is then
                // just "|".
                char[] FirstUserLoginArrayOfChars = (objectToSerialize.FirstUserLogin ?? "").ToCharArray();
                Array.Reverse(FirstUserLoginArrayOfChars);
                string FirstUserLoginForXORReversed = new string(FirstUserLoginArrayOfChars) + '|';
                // Worked example with login "ab": the first key is "ab&" and the second "ba|".
                // Character 0 is XORed with 'a' then 'b', character 1 with 'b' then 'a', and
                // character 2 with '&' then '|'. Character 3 starts over with 'a' then 'b'. Both
                // indexes wrap with %, so a password of any length works.
                for (int i = 0; i < FirstUserPassArrayOfChars.Length; i++)
                {
                    FirstUserPassArrayOfChars[i] = (char)(FirstUserPassArrayOfChars[i] ^ FirstUserLoginForXOR[i % FirstUserLoginForXOR.Length]);
                    // The second pass uses its own index into the reversed key. The keys are the
                    // same length, so each position pairs one login character with its mirror.
                    FirstUserPassArrayOfChars[i] = (char)(FirstUserPassArrayOfChars[i] ^ FirstUserLoginForXORReversed[i % FirstUserLoginForXORReversed.Length]);
                }
                // The masked characters become UTF-16 bytes through Encoding.Unicode, two bytes
                // per char, and are passed to Base64Encoder. The reader reverses this with
                // Base64Decoder and Encoding.Unicode.GetChars, so both sides must keep the same
                // text encoding.
                Base64Encoder base64Encoder = new Base64Encoder(Encoding.Unicode.GetBytes(FirstUserPassArrayOfChars));
                // The array variable is reused to hold the encoded characters, which become the
                // element text in place of the masked ones.
                FirstUserPassArrayOfChars = base64Encoder.GetEncoded();
                rootElement.Add(new XElement("FirstUserPass", new String(FirstUserPassArrayOfChars)));
            }
            else
            {
                // With no password the element is left empty, which the reader maps back to a null
                // FirstUserPass.
                rootElement.Add(new XElement("FirstUserPass", ""));
            }
            if (objectToSerialize.SecondSiteUrl != null)
            {
                rootElement.Add(new XElement("SecondSiteUrl", objectToSerialize.SecondSiteUrl.ToString()));
            }
            else
            {
                rootElement.Add(new XElement("SecondSiteUrl", ""));
            }
            if (objectToSerialize.SecondUserLogin != null)
            {
                rootElement.Add(new XElement("SecondUserLogin", objectToSerialize.SecondUserLogin.ToString()));
            }
            else
            {
                rootElement.Add(new XElement("SecondUserLogin", ""));
            }
            // The second password is masked exactly like the first, but keyed on SecondUserLogin.
            // Any change to either routine needs the matching case in DeSerializeObject changed
            // the same way, or stored passwords no longer decode.
            if (objectToSerialize.SecondUserPass != null)
            {
                char[] SecondUserPassArrayOfChars = objectToSerialize.SecondUserPass.ToCharArray();
                string SecondUserLoginForXOR = objectToSerialize.SecondUserLogin + '&';
                char[] SecondUserLoginArrayOfChars = (objectToSerialize.SecondUserLogin ?? "").ToCharArray();
                Array.Reverse(SecondUserLoginArrayOfChars);
                string SecondUserLoginForXORReversed = new string(SecondUserLoginArrayOfChars) + '|';
                for (int i = 0; i < SecondUserPassArrayOfChars.Length; i++)
                {
                    SecondUserPassArrayOfChars[i] = (char)(SecondUserPassArrayOfChars[i] ^ SecondUserLoginForXOR[i % SecondUserLoginForXOR.Length]);
                    SecondUserPassArrayOfChars[i] = (char)(SecondUserPassArrayOfChars[i] ^ SecondUserLoginForXORReversed[i % SecondUserLoginForXORReversed.Length]);
                }
                Base64Encoder base64Encoder = new Base64Encoder(Encoding.Unicode.GetBytes(SecondUserPassArrayOfChars));
                SecondUserPassArrayOfChars = base64Encoder.GetEncoded();
                rootElement.Add(new XElement("SecondUserPass", new String(SecondUserPassArrayOfChars)));
            }
            else
            {
                rootElement.Add(new XElement("SecondUserPass", ""));
            }
            // Enum values are written by ToString and read back with Enum.Parse, which accepts the
            // member name that ToString produces.
            rootElement.Add(new XElement("TargetOperationType", objectToSerialize.TargetOperationType.ToString()));
            rootElement.Add(new XElement("SourceOperationType", objectToSerialize.SourceOperationType.ToString()));
            if (objectToSerialize.Quote != null)
            {
                rootElement.Add(new XElement("Quote", objectToSerialize.Quote.ToString()));
            }
            else
            {
                rootElement.Add(new XElement("Quote", ""));
            }
            if (objectToSerialize.FieldSeparator != null)
            {
                rootElement.Add(new XElement("FieldSeparator", objectToSerialize.FieldSeparator.ToString()));
            }
            else
            {
                rootElement.Add(new XElement("FieldSeparator", ""));
            }
            rootElement.Add(new XElement("IsImportTypeOfOperation", objectToSerialize.IsImportTypeOfOperation.ToString()));
            rootElement.Add(new XElement("IsCSVFileContainsHeadings", objectToSerialize.IsCSVFileContainsHeadings.ToString()));
            rootElement.Add(new XElement("IsWorkflowsShouldBeSkipped", objectToSerialize.IsWorkflowsShouldBeSkipped.ToString()));
            rootElement.Add(new XElement("IsPreservePermissions", objectToSerialize.IsPreservePermissions.ToString()));
            rootElement.Add(new XElement("IsAttchmentsSholdBeExported", objectToSerialize.IsAttchmentsSholdBeExported.ToString()));
            // DataContainerType and FileDataContainerType are written by name. The reader throws
            // if either element is empty.
            rootElement.Add(new XElement("DataContainerType", objectToSerialize.DataContainerType.ToString()));
            rootElement.Add(new XElement("FileDataContainerType", objectToSerialize.FileDataContainerType.ToString()));
            // IfExistsAction is added as the element content directly. A null goes out as an empty
            // element and is read back as null.
            if (objectToSerialize.IfExistsAction != null)
            {
                rootElement.Add(new XElement("IfExistsAction", objectToSerialize.IfExistsAction));
            }
            else
            {
                rootElement.Add(new XElement("IfExistsAction", ""));
            }
            // List layout: the container element carries a Count attribute holding the list size,
            // or -1 for a null list, plus one child element per entry in list order. The reader
            // uses Count, not the number of children, to decide how many entries to take.
            XElement SourceColumnsXElement = new XElement("SourceColumns");
            if (objectToSerialize.SourceColumns != null)
            {
                // An empty list writes Count="0" with no children. For SourceColumns,
                // TargetColumns and FieldTypes the reader turns both 0 and -1 into null, so an
                // empty list comes back as null.
                SourceColumnsXElement.SetAttributeValue("Count", objectToSerialize.SourceColumns.Count.ToString());
                for (int i = 0; i < objectToSerialize.SourceColumns.Count; i++)
                {
                    SourceColumnsXElement.Add(new XElement("SourceColumnsItem", objectToSerialize.SourceColumns[i]));
                }
            }
            else
            {
                SourceColumnsXElement.SetAttributeValue("Count", "-1");
            }
            rootElement.Add(SourceColumnsXElement);
            XElement TargetColumnsXElement = new XElement("TargetColumns");
            if (objectToSerialize.TargetColumns != null)
            {
                TargetColumnsXElement.SetAttributeValue("Count", objectToSerialize.TargetColumns.Count.ToString());
                for (int i = 0; i < objectToSerialize.TargetColumns.Count; i++)
                {
                    TargetColumnsXElement.Add(new XElement("TargetColumnsItem", objectToSerialize.TargetColumns[i]));
                }
            }
            else
            {
                TargetColumnsXElement.SetAttributeValue("Count", "-1");
            }
            rootElement.Add(TargetColumnsXElement);
            XElement FieldTypesXElement = new XElement("FieldTypes");
            if (objectToSerialize.FieldTypes != null)
            {
                FieldTypesXElement.SetAttributeValue("Count", objectToSerialize.FieldTypes.Count.ToString());
                for (int i = 0; i < objectToSerialize.FieldTypes.Count; i++)
                {
                    // SPFieldType values are written by name through ToString, so the reader can
                    // restore them with Enum.Parse on the same enum.
                    FieldTypesXElement.Add(new XElement("FieldTypesItem", objectToSerialize.FieldTypes[i].ToString()));
                }
            }
            else
            {
                FieldTypesXElement.SetAttributeValue("Count", "-1");
            }
            rootElement.Add(FieldTypesXElement);
            // The *_ConfigSavedInfo lists from here on use the same Count layout. On reading,
            // however, a Count of 0 or -1 produces an empty list rather than null.
            XElement StartSourceListFieldsNames_ConfigSavedInfo = new XElement("StartSourceListFieldsNames_ConfigSavedInfo");
            if (objectToSerialize.StartSourceListFieldsNames_ConfigSavedInfo != null)
            {
                StartSourceListFieldsNames_ConfigSavedInfo.SetAttributeValue("Count", objectToSerialize.StartSourceListFieldsNames_ConfigSavedInfo.Count.ToString());
                for (int i = 0; i < objectToSerialize.StartSourceListFieldsNames_ConfigSavedInfo.Count; i++)
                {
                    StartSourceListFieldsNames_ConfigSavedInfo.Add(new XElement("StartSourceListFieldsNames_ConfigSavedInfoItem", objectToSerialize.StartSourceListFieldsNames_ConfigSavedInfo[i].ToString()));
                }
            }
            else
            {
                StartSourceListFieldsNames_ConfigSavedInfo.SetAttributeValue("Count", "-1");
            }
            rootElement.Add(StartSourceListFieldsNames_ConfigSavedInfo);
            XElement StartTargetListFieldsNames_ConfigSavedInfo = new XElement("StartTargetListFieldsNames_ConfigSavedInfo");
            if (objectToSerialize.StartTargetListFieldsNames_ConfigSavedInfo != null)
            {
                StartTargetListFieldsNames_ConfigSavedInfo.SetAttributeValue("Count", objectToSerialize.StartTargetListFieldsNames_ConfigSavedInfo.Count.ToString());
                for (int i = 0; i < objectToSerialize.StartTargetListFieldsNames_ConfigSavedInfo.Count; i++)
                {
                    StartTargetListFieldsNames_ConfigSavedInfo.Add(new XElement("StartTargetListFieldsNames_ConfigSavedInfoItem", objectToSerialize.StartTargetListFieldsNames_ConfigSavedInfo[i].ToString()));
                }
            }
            else
            {
                StartTargetListFieldsNames_ConfigSavedInfo.SetAttributeValue("Count", "-1");
            }
            rootElement.Add(StartTargetListFieldsNames_ConfigSavedInfo);
            // This list holds SPFieldType values, written by name like FieldTypes and parsed back
            // with Enum.Parse.
            XElement StartListFieldsTypes_ConfigSavedInfo = new XElement("StartListFieldsTypes_ConfigSavedInfo");
            if (objectToSerialize.StartListFieldsTypes_ConfigSavedInfo != null)
            {
                StartListFieldsTypes_ConfigSavedInfo.SetAttributeValue("Count", objectToSerialize.StartListFieldsTypes_ConfigSavedInfo.Count.ToString());
                for (int i = 0; i < objectToSerialize.StartListFieldsTypes_ConfigSavedInfo.Count; i++)
                {
                    StartListFieldsTypes_ConfigSavedInfo.Add(new XElement("StartListFieldsTypes_ConfigSavedInfoItem", objectToSerialize.StartListFieldsTypes_ConfigSavedInfo[i].ToString()));
                }
            }
            else
            {
                StartListFieldsTypes_ConfigSavedInfo.SetAttributeValue("Count", "-1");
            }
            rootElement.Add(StartListFieldsTypes_ConfigSavedInfo);
            XElement TargetListNessesaryFields_ConfigSavedInfo = new XElement("TargetListNessesaryFields_ConfigSavedInfo");
            if (objectToSerialize.TargetListNessesaryFields_ConfigSavedInfo != null)
            {
                TargetListNessesaryFields_ConfigSavedInfo.SetAttributeValue("Count", objectToSerialize.TargetListNessesaryFields_ConfigSavedInfo.Count.ToString());
                for (int i = 0; i < objectToSerialize.TargetListNessesaryFields_ConfigSavedInfo.Count; i++)
                {
                    TargetListNessesaryFields_ConfigSavedInfo.Add(new XElement("TargetListNessesaryFields_ConfigSavedInfoItem", objectToSerialize.TargetListNessesaryFields_ConfigSavedInfo[i].ToString()));
                }
            }
            else
            {
                TargetListNessesaryFields_ConfigSavedInfo.SetAttributeValue("Count", "-1");
            }
            rootElement.Add(TargetListNessesaryFields_ConfigSavedInfo);
            XElement StartSourceListFieldsInternalNames_ConfigSavedInfo = new XElement("StartSourceListFieldsInternalNames_ConfigSavedInfo");
            if (objectToSerialize.StartSourceListFieldsInternalNames_ConfigSavedInfo != null)
            {
                StartSourceListFieldsInternalNames_ConfigSavedInfo.SetAttributeValue("Count", objectToSerialize.StartSourceListFieldsInternalNames_ConfigSavedInfo.Count.ToString());
                for (int i = 0; i < objectToSerialize.StartSourceListFieldsInternalNames_ConfigSavedInfo.Count; i++)
                {
                    StartSourceListFieldsInternalNames_ConfigSavedInfo.Add(new XElement("StartSourceListFieldsInternalNames_ConfigSavedInfoItem", objectToSerialize.StartSourceListFieldsInternalNames_ConfigSavedInfo[i].ToString()));
                }
            }
            else
            {
                StartSourceListFieldsInternalNames_ConfigSavedInfo.SetAttributeValue("Count", "-1");
            }
            rootElement.Add(StartSourceListFieldsInternalNames_ConfigSavedInfo);
            XElement StartTargetListFieldsInternalNames_ConfigSavedInfo = new XElement("StartTargetListFieldsInternalNames_ConfigSavedInfo");
            if (objectToSerialize.StartTargetListFieldsInternalNames_ConfigSavedInfo != null)
            {
                StartTargetListFieldsInternalNames_ConfigSavedInfo.SetAttributeValue("Count", objectToSerialize.StartTargetListFieldsInternalNames_ConfigSavedInfo.Count.ToString());
                for (int i = 0; i < objectToSerialize.StartTargetListFieldsInternalNames_ConfigSavedInfo.Count; i++)
                {
                    StartTargetListFieldsInternalNames_ConfigSavedInfo.Add(new XElement("StartTargetListFieldsInternalNames_ConfigSavedInfoItem", objectToSerialize.StartTargetListFieldsInternalNames_ConfigSavedInfo[i].ToString()));
                }
            }
            else
            {
                StartTargetListFieldsInternalNames_ConfigSavedInfo.SetAttributeValue("Count", "-1");
            }
            rootElement.Add(StartTargetListFieldsInternalNames_ConfigSavedInfo);

            // The children here are named SampleDataListContentItem rather than after their
            // container. The reader takes children by position, so the item name is never checked.
            XElement SampleDataListContent_ConfigSavedInfo = new XElement("SampleDataListContent_ConfigSavedInfo");
            if (objectToSerialize.SampleDataListContent_ConfigSavedInfo != null)
            {
                SampleDataListContent_ConfigSavedInfo.SetAttributeValue("Count", objectToSerialize.SampleDataListContent_ConfigSavedInfo.Count.ToString());
                for (int i = 0; i < objectToSerialize.SampleDataListContent_ConfigSavedInfo.Count; i++)
                {
                    SampleDataListContent_ConfigSavedInfo.Add(new XElement("SampleDataListContentItem", objectToSerialize.SampleDataListContent_ConfigSavedInfo[i].ToString()));
                }
            }
            else
            {
                SampleDataListContent_ConfigSavedInfo.SetAttributeValue("Count", "-1");
            }
            rootElement.Add(SampleDataListContent_ConfigSavedInfo);
           
            // The StreamWriter opens XMLPath in append mode, so the element text goes after the
            // declaration written above instead of replacing it. The file ends up as the
            // declaration, a newline, then the indented text of the root element from
            // XElement.ToString.
            TextWriter SerializedInfoWriter = new StreamWriter(XMLPath, true);
            SerializedInfoWriter.WriteLine("\n" + rootElement);
            // Dispose flushes the appended text and releases the file handle.
            SerializedInfoWriter.Dispose();
            SerializedInfoWriter.Close();
        }

        /// <summary>
        /// Reads a file in the layout SerializeObject writes and returns a new InfoForShare. A
        /// field whose element is missing keeps the value the new object starts with. Parse
        /// failures such as a bad bool, an unknown enum name or a bad Count throw out of the
        /// method, as do empty values in the required fields.
        /// </summary>
        public static InfoForShare DeSerializeObject(String XMLPath)
        {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to deserialize config XML data");

            InfoForShare objectFromDeSerializer = new InfoForShare();
            // IsHaveAccessToChangeRegisry stays false while reading and is set true only after the
            // loop finishes, just before returning.
            objectFromDeSerializer.IsHaveAccessToChangeRegisry = false;

            int currentNumberOfItemsInArray;
            XElement rootXMLElemnt;
            // With DtdProcessing.Prohibit, a file containing a DOCTYPE makes the reader throw
            // XmlException. The null XmlResolver means no external resources are fetched while
            // loading.
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            // The using block closes the file as soon as the root is loaded; everything after this
            // works on the in-memory XElement.
            using (XmlReader configReader = XmlReader.Create(XMLPath, readerSettings))
            {
                rootXMLElemnt = XElement.Load(configReader);
            }
            // Only direct children of the root are visited here. Item children of the list
            // containers are read inside their own cases.
            foreach (XElement element in rootXMLElemnt.Elements())
            {
                // Dispatch uses LocalName, so a namespace on an element does not stop it from
                // matching.
                switch (element.Name.LocalName)
                {
                    case "IsFirstCurrentUserSelected":
                        // Optional bools: an empty or blank value gives false, and anything else
                        // goes to bool.Parse. bool.Parse accepts "True" or "False" in any letter
                        // case and throws FormatException on other text.
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.IsFirstCurrentUserSelected = bool.Parse(element.Value.Trim());
                        else
                            objectFromDeSerializer.IsFirstCurrentUserSelected = false;
                        break;
                    case "IsSecondCurrentUserSelected":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.IsSecondCurrentUserSelected = bool.Parse(element.Value.Trim());
                        else
                            objectFromDeSerializer.IsSecondCurrentUserSelected = false;
                        break;
                    case "IsNewDestinationListShouldBeCreated":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.IsNewDestinationListShouldBeCreated = bool.Parse(element.Value.Trim());
                        else
                            objectFromDeSerializer.IsNewDestinationListShouldBeCreated = false;
                        break;
                    case "FilePath":
                        // Strings are trimmed on read, so a value that is only whitespace becomes
                        // null just like an empty one, and leading or trailing spaces are lost.
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.FilePath = element.Value.Trim();
                        else
                            objectFromDeSerializer.FilePath = null;
                        break;
                    case "DirectoryForShare":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.DirectoryForShare = element.Value.Trim();
                        else
                            objectFromDeSerializer.DirectoryForShare = null;
                        break;
                    case "SourceListName":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.SourceListName = element.Value.Trim();
                        else
                            objectFromDeSerializer.SourceListName = null;
                        break;
                    case "TargetListName":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.TargetListName = element.Value.Trim();
                        else
                            objectFromDeSerializer.TargetListName = null;
                        break;
                    case "FirstSiteUrl":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.FirstSiteUrl = element.Value.Trim();
                        else
                            objectFromDeSerializer.FirstSiteUrl = null;
                        break;
                    case "FirstUserLogin":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.FirstUserLogin = element.Value.Trim();
                        else
                            objectFromDeSerializer.FirstUserLogin = null;
                        break;
                    // Undoes the masking from SerializeObject in reverse order: Base64 decode,
                    // then UTF-16 chars, then the same two XOR passes.
                    case "FirstUserPass":
                        if (element.Value.Trim() != "")
                        {
                            char[] FirstUserPassArrayOfChars = element.Value.Trim().ToCharArray();
                            Base64Decoder base64Decoder = new Base64Decoder(FirstUserPassArrayOfChars);
                            // Encoding.Unicode reads two bytes per character, matching how
                            // SerializeObject produced the bytes from the masked chars.
                            FirstUserPassArrayOfChars = Encoding.Unicode.GetChars(base64Decoder.GetDecoded());
                            // The key comes from the raw, untrimmed FirstUserLogin element on the
                            // root rather than from objectFromDeSerializer, so it works even when
                            // the password element is read before the login. That element must
                            // exist: Element returns null when it is missing, and reading Value
                            // then throws NullReferenceException. An empty login element gives the
                            // keys "&" and "|", the same as a null login on the writing side.
                            string FirstUserLoginForXORUnclosed = rootXMLElemnt.Element(XName.Get("FirstUserLogin")).Value + '&';
                            string FirstUserLoginForXORReversed = new string(rootXMLElemnt.Element(XName.Get("FirstUserLogin")).Value.ToCharArray().Reverse().ToArray()) + '|';
                            // Repeating the XOR with the same two keys in the same order restores
                            // each character, because (c ^ k1 ^ k2) ^ k1 ^ k2 equals c. With login
                            // "ab", position 2 is again XORed with '&' and '|'.
                            for (int i = 0; i < FirstUserPassArrayOfChars.Length; i++)
                            {
                                FirstUserPassArrayOfChars[i] = (char)(FirstUserPassArrayOfChars[i] ^ FirstUserLoginForXORUnclosed[i % FirstUserLoginForXORUnclosed.Length]);
                                FirstUserPassArrayOfChars[i] = (char)(FirstUserPassArrayOfChars[i] ^ FirstUserLoginForXORReversed[i % FirstUserLoginForXORReversed.Length]);
                            }
                            // Only the password is set here; the login is stored by its own case.
                            objectFromDeSerializer.FirstUserPass = new String(FirstUserPassArrayOfChars);
                        }
                        else
                            objectFromDeSerializer.FirstUserPass = null;
                        break;
                    case "SecondSiteUrl":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.SecondSiteUrl = element.Value.Trim();
                        else
                            objectFromDeSerializer.SecondSiteUrl = null;
                        break;
                    case "SecondUserLogin":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.SecondUserLogin = element.Value.Trim();
                        else
                            objectFromDeSerializer.SecondUserLogin = null;
                        break;
                    // Decoded like FirstUserPass, but keyed on the SecondUserLogin element, which
                    // must also be present in the file.
                    case "SecondUserPass":
                        if (element.Value.Trim() != "")
                        {
                            char[] SecondUserPassArrayOfChars = element.Value.Trim().ToCharArray();
                            Base64Decoder base64Decoder = new Base64Decoder(SecondUserPassArrayOfChars);
                            SecondUserPassArrayOfChars = Encoding.Unicode.GetChars(base64Decoder.GetDecoded());
                            string SecondUserLoginForXORUnclosed = rootXMLElemnt.Element(XName.Get("SecondUserLogin")).Value + '&';
                            string SecondUserLoginForXORReversed = new string(rootXMLElemnt.Element(XName.Get("SecondUserLogin")).Value.ToCharArray().Reverse().ToArray()) + '|';
                            for (int i = 0; i < SecondUserPassArrayOfChars.Length; i++)
                            {
                                SecondUserPassArrayOfChars[i] = (char)(SecondUserPassArrayOfChars[i] ^ SecondUserLoginForXORUnclosed[i % SecondUserLoginForXORUnclosed.Length]);
                                SecondUserPassArrayOfChars[i] = (char)(SecondUserPassArrayOfChars[i] ^ SecondUserLoginForXORReversed[i % SecondUserLoginForXORReversed.Length]);
                            }
                            objectFromDeSerializer.SecondUserPass = new String(SecondUserPassArrayOfChars);
                        }
                        else
                            objectFromDeSerializer.SecondUserPass = null;
                        break;
                    case "TargetOperationType":
                        // Required fields: an empty value throws Exception("Invalid input File")
                        // instead of falling back to a default. A non-empty value that
                        // OperationTypes cannot parse makes Enum.Parse throw ArgumentException.
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.TargetOperationType = (OperationTypes)Enum.Parse(typeof(OperationTypes), element.Value.Trim());
                        else
                            throw new Exception("Invalid input File");
                        break;
                    case "SourceOperationType":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.SourceOperationType = (OperationTypes)Enum.Parse(typeof(OperationTypes), element.Value.Trim());
                        else
                            throw new Exception("Invalid input File");
                        break;
                    case "Quote":
                        // Unlike the other strings, Quote and FieldSeparator are compared and
                        // stored without Trim, so spaces around a non-blank value are kept.
                        if (element.Value != "")
                            objectFromDeSerializer.Quote = element.Value;
                        else
                            objectFromDeSerializer.Quote = null;
                        break;
                    case "FieldSeparator":
                        if (element.Value != "")
                            objectFromDeSerializer.FieldSeparator = element.Value;
                        else
                            objectFromDeSerializer.FieldSeparator = null;
                        break;
                    // The required bools here throw on an empty value instead of defaulting to
                    // false like the three flags at the top of the switch.
                    case "IsImportTypeOfOperation":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.IsImportTypeOfOperation = bool.Parse(element.Value.Trim());
                        else
                            throw new Exception("Invalid input File");
                        break;
                    case "IsCSVFileContainsHeadings":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.IsCSVFileContainsHeadings = bool.Parse(element.Value.Trim());
                        else
                            throw new Exception("Invalid input File");
                        break;
                    case "IsWorkflowsShouldBeSkipped":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.IsWorkflowsShouldBeSkipped = bool.Parse(element.Value.Trim());
                        else
                            throw new Exception("Invalid input File");
                        break;
                    case "IsPreservePermissions":
                        if (element.Value.Trim() != "")
                        {
                            objectFromDeSerializer.IsPreservePermissions = bool.Parse(element.Value.Trim());
                            // IsPreservePermissionsLoaded records that the file held this element,
                            // so code elsewhere can tell a loaded value from one left unset by a
                            // file lacking the element.
                            objectFromDeSerializer.IsPreservePermissionsLoaded = true;
                        }
                        else
                            throw new Exception("Invalid input File");
                        break;
                    case "IsAttchmentsSholdBeExported":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.IsAttchmentsSholdBeExported = bool.Parse(element.Value.Trim());
                        else
                            throw new Exception("Invalid input File");
                        break;
                    case "DataContainerType":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.DataContainerType = (DataTypes)Enum.Parse(typeof(DataTypes), element.Value.Trim());
                        else
                            throw new Exception("Invalid input File");
                        break;
                    case "FileDataContainerType":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.FileDataContainerType = (FileDataContainerTypes)Enum.Parse(typeof(FileDataContainerTypes), element.Value.Trim());
                        else
                            throw new Exception("Invalid input File");
                        break;
                    // IfExistsAction is trimmed like the other strings, and a blank value becomes
                    // null.
                    case "IfExistsAction":
                        if (element.Value.Trim() != "")
                            objectFromDeSerializer.IfExistsAction = element.Value.Trim();
                        else
                            objectFromDeSerializer.IfExistsAction = null;
                        break;
                    case "SourceColumns":
                        // The count comes from the first attribute, the only one SerializeObject
                        // writes. With no attribute, ToList()[0] throws
                        // ArgumentOutOfRangeException, and a non-numeric value makes int.Parse
                        // throw FormatException.
                        currentNumberOfItemsInArray = int.Parse(element.Attributes().ToList()[0].Value);
                        // A Count of 0 or -1 leaves SourceColumns null. For example, Count="2"
                        // with two SourceColumnsItem children gives a two-entry list.
                        if (currentNumberOfItemsInArray > 0)
                        {
                            objectFromDeSerializer.SourceColumns = new List<string>();
                            for (int i = 0; i < currentNumberOfItemsInArray; i++)
                            {
                                // Children are taken by position up to Count. Children beyond
                                // Count are ignored, and fewer children than Count throws
                                // ArgumentOutOfRangeException. The child list is rebuilt on every
                                // iteration.
                                objectFromDeSerializer.SourceColumns.Add(element.Elements().ToList()[i].Value.Trim());
                            }
                        }
                        else
                            objectFromDeSerializer.SourceColumns = null;
                        break;
                    case "TargetColumns":
                        currentNumberOfItemsInArray = int.Parse(element.Attributes().ToList()[0].Value);
                        if (currentNumberOfItemsInArray > 0)
                        {
                            objectFromDeSerializer.TargetColumns = new List<string>();
                            for (int i = 0; i < currentNumberOfItemsInArray; i++)
                            {
                                objectFromDeSerializer.TargetColumns.Add(element.Elements().ToList()[i].Value.Trim());
                            }
                        }
                        else
                            objectFromDeSerializer.TargetColumns = null;
                        break;
                    case "FieldTypes":
                        currentNumberOfItemsInArray = int.Parse(element.Attributes().ToList()[0].Value);
                        if (currentNumberOfItemsInArray > 0)
                        {
                            objectFromDeSerializer.FieldTypes = new List<SPFieldType>();
                            for (int i = 0; i < currentNumberOfItemsInArray; i++)
                            {
                                // Each FieldTypesItem must parse as SPFieldType, either a member
                                // name or a number, which Enum.Parse also accepts; otherwise
                                // Enum.Parse throws.
                                objectFromDeSerializer.FieldTypes.Add((SPFieldType)Enum.Parse(typeof(SPFieldType), element.Elements().ToList()[i].Value.Trim()));
                            }
                        }
                        else
                            objectFromDeSerializer.FieldTypes = null;
                        break;
                    case "StartSourceListFieldsNames_ConfigSavedInfo":
                        currentNumberOfItemsInArray = int.Parse(element.Attributes().ToList()[0].Value);
                        // For the ConfigSavedInfo lists, a Count of 0 or -1 yields an empty list,
                        // not null, so after a load these lists can be iterated without a null
                        // check.
                        if (currentNumberOfItemsInArray > 0)
                        {
                            objectFromDeSerializer.StartSourceListFieldsNames_ConfigSavedInfo = new List<string>();
                            for (int i = 0; i < currentNumberOfItemsInArray; i++)
                            {
                                objectFromDeSerializer.StartSourceListFieldsNames_ConfigSavedInfo.Add(element.Elements().ToList()[i].Value.Trim());
                            }
                        }
                        else
                            objectFromDeSerializer.StartSourceListFieldsNames_ConfigSavedInfo = new List<string>();
                        break;
                    case "StartTargetListFieldsNames_ConfigSavedInfo":
                        currentNumberOfItemsInArray = int.Parse(element.Attributes().ToList()[0].Value);
                        if (currentNumberOfItemsInArray > 0)
                        {
                            objectFromDeSerializer.StartTargetListFieldsNames_ConfigSavedInfo = new List<string>();
                            for (int i = 0; i < currentNumberOfItemsInArray; i++)
                            {
                                objectFromDeSerializer.StartTargetListFieldsNames_ConfigSavedInfo.Add(element.Elements().ToList()[i].Value.Trim());
                            }
                        }
                        else
                            objectFromDeSerializer.StartTargetListFieldsNames_ConfigSavedInfo = new List<string>();
                        break;
                    case "StartListFieldsTypes_ConfigSavedInfo":
                        currentNumberOfItemsInArray = int.Parse(element.Attributes().ToList()[0].Value);
                        if (currentNumberOfItemsInArray > 0)
                        {
                            objectFromDeSerializer.StartListFieldsTypes_ConfigSavedInfo = new List<SPFieldType>();
                            for (int i = 0; i < currentNumberOfItemsInArray; i++)
                            {
                                objectFromDeSerializer.StartListFieldsTypes_ConfigSavedInfo.Add((SPFieldType)Enum.Parse(typeof(SPFieldType), element.Elements().ToList()[i].Value.Trim()));
                            }
                        }
                        else
                            objectFromDeSerializer.StartListFieldsTypes_ConfigSavedInfo = new List<SPFieldType>();
                        break;
                    case "TargetListNessesaryFields_ConfigSavedInfo":
                        currentNumberOfItemsInArray = int.Parse(element.Attributes().ToList()[0].Value);
                        if (currentNumberOfItemsInArray > 0)
                        {
                            objectFromDeSerializer.TargetListNessesaryFields_ConfigSavedInfo = new List<string>();
                            for (int i = 0; i < currentNumberOfItemsInArray; i++)
                            {
                                objectFromDeSerializer.TargetListNessesaryFields_ConfigSavedInfo.Add(element.Elements().ToList()[i].Value.Trim());
                            }
                        }
                        else
                            objectFromDeSerializer.TargetListNessesaryFields_ConfigSavedInfo = new List<string>();
                        break;
                    case "StartSourceListFieldsInternalNames_ConfigSavedInfo":
                        currentNumberOfItemsInArray = int.Parse(element.Attributes().ToList()[0].Value);
                        if (currentNumberOfItemsInArray > 0)
                        {
                            objectFromDeSerializer.StartSourceListFieldsInternalNames_ConfigSavedInfo = new List<string>();
                            for (int i = 0; i < currentNumberOfItemsInArray; i++)
                            {
                                objectFromDeSerializer.StartSourceListFieldsInternalNames_ConfigSavedInfo.Add(element.Elements().ToList()[i].Value.Trim());
                            }
                        }
                        else
                            objectFromDeSerializer.StartSourceListFieldsInternalNames_ConfigSavedInfo = new List<string>();
                        break;
                    case "StartTargetListFieldsInternalNames_ConfigSavedInfo":
                        currentNumberOfItemsInArray = int.Parse(element.Attributes().ToList()[0].Value);
                        if (currentNumberOfItemsInArray > 0)
                        {
                            objectFromDeSerializer.StartTargetListFieldsInternalNames_ConfigSavedInfo = new List<string>();
                            for (int i = 0; i < currentNumberOfItemsInArray; i++)
                            {
                                objectFromDeSerializer.StartTargetListFieldsInternalNames_ConfigSavedInfo.Add(element.Elements().ToList()[i].Value.Trim());
                            }
                        }
                        else
                            objectFromDeSerializer.StartTargetListFieldsInternalNames_ConfigSavedInfo = new List<string>();
                        break;
                    case "SampleDataListContent_ConfigSavedInfo":
                        currentNumberOfItemsInArray = int.Parse(element.Attributes().ToList()[0].Value);
                        if (currentNumberOfItemsInArray > 0)
                        {
                            objectFromDeSerializer.SampleDataListContent_ConfigSavedInfo = new List<string>();
                            for (int i = 0; i < currentNumberOfItemsInArray; i++)
                            {
                                objectFromDeSerializer.SampleDataListContent_ConfigSavedInfo.Add(element.Elements().ToList()[i].Value.Trim());
                            }
                        }
                        else
                            objectFromDeSerializer.SampleDataListContent_ConfigSavedInfo = new List<string>();
                        break;
                    // Unrecognized element names fall through here, so extra elements in the file
                    // are ignored without error.
                    default:
                        break;
                }
            }
            objectFromDeSerializer.IsHaveAccessToChangeRegisry = true;
            // A new object is built on every call; nothing is kept between calls.
            return objectFromDeSerializer;
        }
    }
}
