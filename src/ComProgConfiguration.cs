/*
 * Keeps per-programmer settings for the COM programmer in ComProgConfig.xml, in the program's
 * current directory. LoadConfiguration fills two parallel arrays indexed by programmer number:
 * CP_Configuration holds the values in use for one port, and ComProgConfig_ holds every port entry
 * accepted under each programmer's element. While it reads, it checks and repairs the XML, writes
 * defaults into the document and calls SaveConfiguration when anything changed. SaveConfiguration
 * writes both arrays back into the same in-memory XmlDocument and saves it, so LoadConfiguration
 * must have run first to create the arrays and the document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ComProg
{
    internal class ComProgConfiguration
    {
        /// <summary>
        /// Shared XML document. It is loaded from disk on the first LoadConfiguration call only,
        /// replaced by a new skeleton when its root element is missing, and reused by every later
        /// load and save.
        /// </summary>
        public static XmlDocument ComProgrammerConfigurationXml;
        /// <summary>
        /// Values in use for each programmer, indexed by ComProgNumberType. They come from entry 0
        /// of the port list, then from the entry whose Port matches the port passed to
        /// LoadConfiguration. SaveConfiguration writes these, not the list, for the port it is
        /// given.
        /// </summary>
        public static ConfigurationStructure[] CP_Configuration;
        /// <summary>
        /// Every accepted port entry per programmer, at the same index as CP_Configuration. The two
        /// lists inside each element are filled together, so item i of PortListPinConfiguration and
        /// item i of PortListTimes describe the same entry.
        /// </summary>
        private static ConfigurationListStructure[] ComProgConfig_;

        /// <summary>
        /// Timing values of one port entry. In the XML, ProgramTime and ReChargeTime share the Time
        /// attribute, with ReChargeTime in the upper 16 bits, and ChargeTime has its own attribute.
        /// </summary>
        public struct ConfiguratioTimesListStructure
        {
            public ushort ChargeTime;
            public ushort ProgramTime;
            public ushort ReChargeTime;
        }

        public struct ConfigurationListStructure
        {
            public byte WriteAllSet;
            public List<PinConfiguratioListStructure> PortListPinConfiguration;
            public List<ConfiguratioTimesListStructure> PortListTimes;
        }

        /// <summary>
        /// ComProgrammer is the XML element name; when it is null or empty, both load and save skip
        /// the programmer.
        /// </summary>
        public struct ConfigurationStructure
        {
            public byte WriteAllSet;
            public string ComProgrammer;
            public uint PinConfiguration;
            public ushort ChargeTime;
            public ushort ProgramTime;
            public ushort ReChargeTime;
        }

        /// <summary>
        /// PortName is empty for entry 0 when its element has no Port attribute; later entries need
        /// a name that is not empty and not yet listed.
        /// </summary>
        public struct PinConfiguratioListStructure
        {
            public string PortName;
            public uint PinConfiguration;
        }

        /// <summary>
        /// Writes the arrays into the loaded document and saves it; it does nothing when no
        /// document exists, and it reports a missing root without saving. For each named programmer
        /// whose element exists, list entry i goes to the i-th PinConfiguration child, which is
        /// created when missing, and its Port, Value, Time and ChargeTime attributes are created
        /// empty and then set. The entry whose Port equals PortName_ takes its values from
        /// CP_Configuration instead of the list. Programmers whose element is missing are left out,
        /// and the file is saved anyway.
        /// </summary>
        public static void SaveConfiguration(string PortName_)
        {
            int programmerIndex, portIndex;
            XmlNode rootNode = null;
            XmlNode pinNode = null;
            XmlNode programmerNode = null;
            if (ComProgrammerConfigurationXml != null)
            {
                ComProgForm.OutToTraceTextBox(" COM Programmer: Save Configuration ...");
                rootNode = ComProgrammerConfigurationXml.SelectNodes("ComProgrammerConfiguration")[0];
                if (rootNode == null)
                {
                    ComProgForm.ErrorOutToTraceTextBox(" COM Programmer: Configuration - Not found");
                    return;
                }
                for (programmerIndex = 0; programmerIndex < ComProgConfig_.Length; programmerIndex++)
                {
                    if (CP_Configuration[programmerIndex].ComProgrammer != null && !(CP_Configuration[programmerIndex].ComProgrammer == ""))
                    {
                        programmerNode = rootNode.SelectNodes(CP_Configuration[programmerIndex].ComProgrammer)[0];
                        if (programmerNode != null)
                        {
                            string value;
                            for (portIndex = 0; portIndex < ComProgConfig_[programmerIndex].PortListPinConfiguration.Count; portIndex++)
                            {
                                // Indexing an XmlNodeList past its end yields null rather than
                                // throwing, which the check below relies on.
                                pinNode = programmerNode.SelectNodes("PinConfiguration")[portIndex];
                                if (pinNode == null)
                                {
                                    pinNode = ComProgrammerConfigurationXml.CreateNode(XmlNodeType.Element, "PinConfiguration", "");
                                    programmerNode.AppendChild(pinNode);
                                    // Each earlier index already exists or was just appended, so
                                    // the new element sits at portIndex and re-selecting returns
                                    // it.
                                    pinNode = programmerNode.SelectNodes("PinConfiguration")[portIndex];
                                }
                                if (pinNode.Attributes.GetNamedItem("Port") == null)
                                {
                                    pinNode.Attributes.Append(ComProgrammerConfigurationXml.CreateAttribute("Port")).Value = "";
                                }
                                value = ComProgConfig_[programmerIndex].PortListPinConfiguration[portIndex].PortName;
                                pinNode.Attributes.GetNamedItem("Port").Value = value;
                                uint time, chargeTime;
                                if (value == PortName_)
                                {
                                    value = CP_Configuration[programmerIndex].PinConfiguration.ToString();
                                    time = CP_Configuration[programmerIndex].ReChargeTime;
                                    // Time packs ReChargeTime in the upper 16 bits and ProgramTime
                                    // in the lower: ReChargeTime 100 and ProgramTime 250 give 100
                                    // * 65536 + 250 = 6553850.
                                    time <<= 16;
                                    time += CP_Configuration[programmerIndex].ProgramTime;
                                    chargeTime = CP_Configuration[programmerIndex].ChargeTime;
                                }
                                else
                                {
                                    value = ComProgConfig_[programmerIndex].PortListPinConfiguration[portIndex].PinConfiguration.ToString();
                                    time = ComProgConfig_[programmerIndex].PortListTimes[portIndex].ReChargeTime;
                                    time <<= 16;
                                    time += ComProgConfig_[programmerIndex].PortListTimes[portIndex].ProgramTime;
                                    chargeTime = ComProgConfig_[programmerIndex].PortListTimes[portIndex].ChargeTime;
                                }
                                // Missing attributes are created empty first so the assignments
                                // below can always look them up by name.
                                if (pinNode.Attributes.GetNamedItem("Value") == null)
                                {
                                    pinNode.Attributes.Append(ComProgrammerConfigurationXml.CreateAttribute("Value")).Value = "";
                                }
                                if (pinNode.Attributes.GetNamedItem("Time") == null)
                                {
                                    pinNode.Attributes.Append(ComProgrammerConfigurationXml.CreateAttribute("Time")).Value = "";
                                }
                                if (pinNode.Attributes.GetNamedItem("ChargeTime") == null)
                                {
                                    pinNode.Attributes.Append(ComProgrammerConfigurationXml.CreateAttribute("ChargeTime")).Value = "";
                                }
                                pinNode.Attributes.GetNamedItem("Value").Value = value;
                                pinNode.Attributes.GetNamedItem("Time").Value = time.ToString();
                                pinNode.Attributes.GetNamedItem("ChargeTime").Value = chargeTime.ToString();
                            }
                            // WriteAllSet is only updated here, never created; LoadConfiguration
                            // creates it when it is absent.
                            pinNode = programmerNode.SelectNodes("WriteAllSet")[0];
                            if (pinNode != null)
                            {
                                if (pinNode.Attributes.GetNamedItem("Value") == null)
                                {
                                    pinNode.Attributes.Append(ComProgrammerConfigurationXml.CreateAttribute("Value")).Value = "";
                                }
                                // The selected programmer, ComProgForm.ComProgNumber, writes its
                                // in-use value. This choice goes by programmer, whereas the port
                                // entries above go by port name.
                                if (programmerIndex == (int)ComProgForm.ComProgNumber)
                                {
                                    value = CP_Configuration[programmerIndex].WriteAllSet.ToString();
                                }
                                else
                                {
                                    value = ComProgConfig_[programmerIndex].WriteAllSet.ToString();
                                }
                                pinNode.Attributes.GetNamedItem("Value").Value = value;
                            }
                        }
                    }
                }
                // A failed save is reported in the trace box and not rethrown; the in-memory
                // document keeps the new values.
                try
                {
                    ComProgrammerConfigurationXml.Save(ComProgForm.CurrentDirectory + "\\ComProgConfig.xml");
                    ComProgForm.OutToTraceTextBox(" Ok");
                }
                catch
                {
                    ComProgForm.ErrorOutToTraceTextBox(" COM Programmer: Save Configuration - ERROR");
                }
            }
        }

        /// <summary>
        /// Reports a bad or missing setting as an error line, then adds a line saying its default
        /// is used; the caller applies the default itself.
        /// </summary>
        private static void LoadConfigurationErrorOut(string ConfigParameter_, string ProgrammerName_, string ErrorMssage_)
        {
            ComProgForm.ErrorOutToTraceTextBox(" COM Programmer ( " + ProgrammerName_ + " ): Configuration - " + ConfigParameter_ + ErrorMssage_);
            ComProgForm.OutToTraceTextBox(" COM Programmer ( " + ProgrammerName_ + " ): Configuration - " + ConfigParameter_ + " Default");
        }

        /// <summary>
        /// Same report for one PinConfiguration entry, with its index added as N.
        /// </summary>
        private static void LoadConfigurationErrorOut(string ConfigParameter_, string ProgrammerName_, string ErrorMssage_, int ListNum_)
        {
            ComProgForm.ErrorOutToTraceTextBox(" COM Programmer ( " + ProgrammerName_ + ", N = " + ListNum_.ToString() + " ): Configuration - " + ConfigParameter_ + ErrorMssage_);
            ComProgForm.OutToTraceTextBox(" COM Programmer ( " + ProgrammerName_ + ", N = " + ListNum_.ToString() + " ): Configuration - Default " + ConfigParameter_);
        }

        /// <summary>
        /// Rebuilds both arrays from scratch, then reads each named programmer's element and
        /// repairs the document as it goes: missing elements and attributes are added with
        /// defaults, and values that are zero, unparsable or out of range are replaced. Entry 0 of
        /// the port list always supplies the values in use, and an entry whose Port equals
        /// PortName_ overrides them. When the selected programmer has no entry for PortName_, one
        /// is added with the values in use. Any repair or addition sets changed, and the document
        /// is then saved.
        /// </summary>
        public static void LoadConfiguration(string PortName_)
        {
            int programmerIndex, listIndex, nodeIndex;
            bool changed = false;
            XmlNode rootNode = null;
            XmlNode itemNode = null;
            XmlNode programmerNode = null;
            // The array length is the numeric value of ComProgrammerNumber; the indices are cast
            // back to ComProgNumberType below.
            CP_Configuration = new ConfigurationStructure[(int)ComProgForm.ComProgNumberType.ComProgrammerNumber];
            ComProgConfig_ = new ConfigurationListStructure[(int)ComProgForm.ComProgNumberType.ComProgrammerNumber];
            for (programmerIndex = 0; programmerIndex < ComProgConfig_.Length; programmerIndex++)
            {
                CP_Configuration[programmerIndex].WriteAllSet = 0;
                CP_Configuration[programmerIndex].PinConfiguration = 0u;
                CP_Configuration[programmerIndex].ComProgrammer = null;
                // Fallback values used until the port entries are read.
                CP_Configuration[programmerIndex].ChargeTime = 20000;
                CP_Configuration[programmerIndex].ProgramTime = 100;
                CP_Configuration[programmerIndex].ReChargeTime = 100;
                ComProgConfig_[programmerIndex].WriteAllSet = 0;
                ComProgConfig_[programmerIndex].PortListPinConfiguration = null;
                ComProgConfig_[programmerIndex].PortListTimes = null;
                // Only AVR, PIC16, BootAVR and I2CEEP get an element name. Their continue skips
                // the reset after the switch, so any other index stays null and is ignored by load
                // and save.
                switch ((ComProgForm.ComProgNumberType)programmerIndex)
                {
                    case ComProgForm.ComProgNumberType.AVR:
                        CP_Configuration[programmerIndex].ComProgrammer = "AVR";
                        continue;
                    case ComProgForm.ComProgNumberType.PIC16:
                        CP_Configuration[programmerIndex].ComProgrammer = "PIC16";
                        continue;
                    case ComProgForm.ComProgNumberType.BootAVR:
                        CP_Configuration[programmerIndex].ComProgrammer = "BootAVR";
                        continue;
                    case ComProgForm.ComProgNumberType.I2CEEP:
                        CP_Configuration[programmerIndex].ComProgrammer = "I2CEEP";
                        continue;
                }
                CP_Configuration[programmerIndex].ComProgrammer = null;
            }
            // The file is read only when no document is held yet; later calls work on the
            // in-memory copy, including repairs made earlier. A missing or unreadable file leaves
            // an empty document, which the root check below then replaces.
            if (ComProgrammerConfigurationXml == null)
            {
                ComProgrammerConfigurationXml = new XmlDocument();
                ComProgForm.OutToTraceTextBox(" COM Programmer: Load Configuration ...");
                ComProgForm.OutToTraceTextBox(" " + ComProgForm.CurrentDirectory + "\\ComProgConfig.xml");
                if (File.Exists(ComProgForm.CurrentDirectory + "\\ComProgConfig.xml"))
                {
                    try
                    {
                        ComProgrammerConfigurationXml.Load(ComProgForm.CurrentDirectory + "\\ComProgConfig.xml");
                        ComProgForm.OutToTraceTextBox(" COM Programmer: Configuration - Loaded");
                    }
                    catch
                    {
                        ComProgForm.ErrorOutToTraceTextBox(" COM Programmer: Load Configuration: File ERROR");
                    }
                }
                else
                {
                    ComProgForm.ErrorOutToTraceTextBox(" COM Programmer: Load Configuration ERROR, File not found");
                }
            }
            rootNode = ComProgrammerConfigurationXml.SelectNodes("ComProgrammerConfiguration")[0];
            if (rootNode == null)
            {
                ComProgForm.ErrorOutToTraceTextBox(" COM Programmer: Configuration - Not found");
                // A fresh document with a declaration and an empty root; changed forces a save, so
                // the next run finds the file.
                ComProgrammerConfigurationXml = new XmlDocument();
                ComProgrammerConfigurationXml.AppendChild(ComProgrammerConfigurationXml.CreateXmlDeclaration("1.0", "UTF-8", null));
                rootNode = ComProgrammerConfigurationXml.CreateNode(XmlNodeType.Element, "ComProgrammerConfiguration", "");
                ComProgrammerConfigurationXml.AppendChild(rootNode);
                ComProgForm.OutToTraceTextBox(" COM Programmer: Configuration - Default");
                changed = true;
            }
            for (programmerIndex = 0; programmerIndex < ComProgConfig_.Length; programmerIndex++)
            {
                if (CP_Configuration[programmerIndex].ComProgrammer != null && !(CP_Configuration[programmerIndex].ComProgrammer == ""))
                {
                    string programmerName = CP_Configuration[programmerIndex].ComProgrammer;
                    programmerNode = rootNode.SelectNodes(programmerName)[0];
                    if (programmerNode == null)
                    {
                        LoadConfigurationErrorOut("", programmerName, " not found");
                        programmerNode = ComProgrammerConfigurationXml.CreateNode(XmlNodeType.Element, programmerName, "");
                        rootNode.AppendChild(programmerNode);
                        changed = true;
                    }
                    // WriteAllSet is read from the Value attribute of a child element. A missing
                    // element or attribute gets the default from WriteAllSetupForm, and so does a
                    // value of 0 or text Convert.ToByte cannot parse, for example "300" or "abc".
                    itemNode = programmerNode.SelectNodes("WriteAllSet")[0];
                    if (itemNode == null)
                    {
                        LoadConfigurationErrorOut("Write All Set", programmerName, " not found");
                        itemNode = ComProgrammerConfigurationXml.CreateNode(XmlNodeType.Element, "WriteAllSet", "");
                        programmerNode.AppendChild(itemNode);
                        changed = true;
                    }
                    if (itemNode.Attributes.GetNamedItem("Value") == null)
                    {
                        LoadConfigurationErrorOut("Write All Set: Value", programmerName, " not found");
                        ComProgConfig_[programmerIndex].WriteAllSet = WriteAllSetupForm.GetDefaultWriteAllSet();
                        itemNode.Attributes.Append(ComProgrammerConfigurationXml.CreateAttribute("Value")).Value = ComProgConfig_[programmerIndex].WriteAllSet.ToString();
                        changed = true;
                    }
                    try
                    {
                        ComProgConfig_[programmerIndex].WriteAllSet = Convert.ToByte(itemNode.Attributes.GetNamedItem("Value").Value);
                        if (ComProgConfig_[programmerIndex].WriteAllSet == 0)
                        {
                            LoadConfigurationErrorOut("Write All Set: Value", programmerName, " - Error");
                            ComProgConfig_[programmerIndex].WriteAllSet = WriteAllSetupForm.GetDefaultWriteAllSet();
                            itemNode.Attributes.GetNamedItem("Value").Value = ComProgConfig_[programmerIndex].WriteAllSet.ToString();
                            changed = true;
                        }
                    }
                    catch
                    {
                        LoadConfigurationErrorOut("Write All Set: Value", programmerName, " - Error");
                        ComProgConfig_[programmerIndex].WriteAllSet = WriteAllSetupForm.GetDefaultWriteAllSet();
                        changed = true;
                    }
                    // Fresh lists for this programmer; they are filled only with the entries
                    // accepted below.
                    ComProgConfig_[programmerIndex].PortListPinConfiguration = new List<PinConfiguratioListStructure>();
                    ComProgConfig_[programmerIndex].PortListTimes = new List<ConfiguratioTimesListStructure>();
                    uint times;
                    ushort programTime, reChargeTime;
                    uint pinConfiguration;
                    string portName;
                    string currentPort = PortName_;
                    PinConfiguratioListStructure pinItem;
                    ConfiguratioTimesListStructure timesItem;
                    // At most 255 PinConfiguration children are read. A missing entry 0 is created
                    // so each programmer has at least one entry, and the first missing later index
                    // ends the loop.
                    for (nodeIndex = 0; nodeIndex < 255; nodeIndex++)
                    {
                        itemNode = programmerNode.SelectNodes("PinConfiguration")[nodeIndex];
                        if (itemNode == null)
                        {
                            if (nodeIndex != 0)
                            {
                                break;
                            }
                            LoadConfigurationErrorOut("Pin Configuration", programmerName, " not found", nodeIndex);
                            itemNode = ComProgrammerConfigurationXml.CreateNode(XmlNodeType.Element, "PinConfiguration", "");
                            programmerNode.AppendChild(itemNode);
                            changed = true;
                        }
                        if (itemNode.Attributes.GetNamedItem("Value") == null)
                        {
                            LoadConfigurationErrorOut("Pin Configuration: Value", programmerName, " not found", nodeIndex);
                            pinConfiguration = ComProgPinConfigForm.GetDefaultPinConfiguration();
                            itemNode.Attributes.Append(ComProgrammerConfigurationXml.CreateAttribute("Value")).Value = pinConfiguration.ToString();
                            changed = true;
                        }
                        // The default Time, 6553700, is 100 * 65536 + 100: a program time and a
                        // recharge time of 100 each, the same pair the catch block below builds.
                        if (itemNode.Attributes.GetNamedItem("Time") == null)
                        {
                            LoadConfigurationErrorOut("Pin Configuration: Time", programmerName, " not found", nodeIndex);
                            itemNode.Attributes.Append(ComProgrammerConfigurationXml.CreateAttribute("Time")).Value = 6553700u.ToString();
                            changed = true;
                        }
                        if (itemNode.Attributes.GetNamedItem("ChargeTime") == null)
                        {
                            LoadConfigurationErrorOut("Pin Configuration: Charge Time", programmerName, " not found", nodeIndex);
                            itemNode.Attributes.Append(ComProgrammerConfigurationXml.CreateAttribute("ChargeTime")).Value = 20000u.ToString();
                            changed = true;
                        }
                        try
                        {
                            // Zero, or text that is not a valid uint, falls back to the pin
                            // default from ComProgPinConfigForm and is written back into the
                            // attribute.
                            pinConfiguration = Convert.ToUInt32(itemNode.Attributes.GetNamedItem("Value").Value);
                            if (pinConfiguration == 0u)
                            {
                                LoadConfigurationErrorOut("Pin Configuration: Value", programmerName, " Error", nodeIndex);
                                pinConfiguration = ComProgPinConfigForm.GetDefaultPinConfiguration();
                                itemNode.Attributes.GetNamedItem("Value").Value = pinConfiguration.ToString();
                                changed = true;
                            }
                        }
                        catch
                        {
                            LoadConfigurationErrorOut("Pin Configuration", programmerName, " - Error", nodeIndex);
                            pinConfiguration = ComProgPinConfigForm.GetDefaultPinConfiguration();
                            itemNode.Attributes.GetNamedItem("Value").Value = pinConfiguration.ToString();
                            changed = true;
                        }
                        try
                        {
                            // Example: Time 6553605 splits into programTime 5 and reChargeTime
                            // 100. Since 5 is below 10, programTime becomes 100 and Time is
                            // rewritten as 6553700. Values above 60000 are cut to 60000.
                            times = Convert.ToUInt32(itemNode.Attributes.GetNamedItem("Time").Value);
                            programTime = (ushort)(times & 65535u);
                            reChargeTime = (ushort)(times >> 16 & 65535u);
                            if (programTime < 10 || programTime > 60000)
                            {
                                LoadConfigurationErrorOut("Pin Configuration: Program Time - Value", programmerName, " Error", nodeIndex);
                                if (programTime < 10)
                                {
                                    programTime = 100;
                                }
                                else
                                {
                                    programTime = 60000;
                                }
                                // This repacks with reChargeTime still unchecked; the block below
                                // repacks again if that half is also out of range.
                                times = ((uint)reChargeTime << 16) + programTime;
                                itemNode.Attributes.GetNamedItem("Time").Value = times.ToString();
                                changed = true;
                            }
                            if (reChargeTime < 10 || reChargeTime > 60000)
                            {
                                LoadConfigurationErrorOut("Pin Configuration: ReCharge Time - Value", programmerName, " Error", nodeIndex);
                                if (reChargeTime < 10)
                                {
                                    reChargeTime = 100;
                                }
                                else
                                {
                                    reChargeTime = 60000;
                                }
                                times = ((uint)reChargeTime << 16) + programTime;
                                itemNode.Attributes.GetNamedItem("Time").Value = times.ToString();
                                changed = true;
                            }
                        }
                        catch
                        {
                            LoadConfigurationErrorOut("Pin Configuration: Time", programmerName, " Error", nodeIndex);
                            programTime = 100;
                            reChargeTime = 100;
                            times = ((uint)reChargeTime << 16) + programTime;
                            itemNode.Attributes.GetNamedItem("Time").Value = times.ToString();
                            changed = true;
                        }
                        try
                        {
                            // Only the low 16 bits are kept, then held to the same limits as the
                            // times above: below 10 becomes 100 and above 60000 becomes 60000.
                            // Text that does not parse gives 5000. From here on, times holds the
                            // charge time, not the packed pair.
                            times = Convert.ToUInt32(itemNode.Attributes.GetNamedItem("ChargeTime").Value);
                            times &= 65535u;
                            if (times < 10u || times > 60000u)
                            {
                                LoadConfigurationErrorOut("Pin Configuration: Charge Time - Value", programmerName, " Error", nodeIndex);
                                if (times < 10u)
                                {
                                    times = 100u;
                                }
                                else
                                {
                                    times = 60000u;
                                }
                                itemNode.Attributes.GetNamedItem("ChargeTime").Value = times.ToString();
                                changed = true;
                            }
                        }
                        catch
                        {
                            LoadConfigurationErrorOut("Pin Configuration: Charge Time", programmerName, " Error", nodeIndex);
                            times = 5000u;
                            itemNode.Attributes.GetNamedItem("ChargeTime").Value = times.ToString();
                            changed = true;
                        }
                        // An entry is kept when it is entry 0, or when it has a Port attribute
                        // whose value is not empty and not already in the list. A duplicate name
                        // clears portName, so the later entry is dropped and only the first entry
                        // with that name counts.
                        if (nodeIndex == 0 || itemNode.Attributes.GetNamedItem("Port") != null)
                        {
                            portName = "";
                            if (itemNode.Attributes.GetNamedItem("Port") != null)
                            {
                                portName = itemNode.Attributes.GetNamedItem("Port").Value;
                                for (listIndex = 0; listIndex < ComProgConfig_[programmerIndex].PortListPinConfiguration.Count; listIndex++)
                                {
                                    if (ComProgConfig_[programmerIndex].PortListPinConfiguration[listIndex].PortName == portName)
                                    {
                                        portName = "";
                                        break;
                                    }
                                }
                            }
                            if (nodeIndex == 0 || portName != "")
                            {
                                // Entry 0 always sets the values in use first, and a later entry
                                // matching the requested port overwrites them. For example, with
                                // entries COM1 and COM3 and COM3 requested, COM3's values win and
                                // both entries are listed. Clearing currentPort marks the port as
                                // found, which stops the addition after the loop.
                                if (nodeIndex == 0 || portName == currentPort)
                                {
                                    CP_Configuration[programmerIndex].PinConfiguration = pinConfiguration;
                                    CP_Configuration[programmerIndex].WriteAllSet = ComProgConfig_[programmerIndex].WriteAllSet;
                                    CP_Configuration[programmerIndex].ChargeTime = (ushort)times;
                                    CP_Configuration[programmerIndex].ProgramTime = programTime;
                                    CP_Configuration[programmerIndex].ReChargeTime = reChargeTime;
                                    if (portName == currentPort)
                                    {
                                        currentPort = "";
                                    }
                                }
                                pinItem.PinConfiguration = pinConfiguration;
                                pinItem.PortName = portName;
                                ComProgConfig_[programmerIndex].PortListPinConfiguration.Add(pinItem);
                                timesItem.ChargeTime = (ushort)times;
                                timesItem.ProgramTime = programTime;
                                timesItem.ReChargeTime = reChargeTime;
                                ComProgConfig_[programmerIndex].PortListTimes.Add(timesItem);
                            }
                        }
                    }
                    // Fallback that copies the pin value of list entry 0, which is always present
                    // by this point.
                    if (CP_Configuration[programmerIndex].PinConfiguration == 0u)
                    {
                        CP_Configuration[programmerIndex].PinConfiguration = ComProgConfig_[programmerIndex].PortListPinConfiguration[0].PinConfiguration;
                    }
                    // For the selected programmer, a requested port with no entry gets a new list
                    // item holding the values in use, which are entry 0's. Setting changed makes
                    // the save below create its PinConfiguration element.
                    if (programmerIndex == (int)ComProgForm.ComProgNumber && currentPort != "")
                    {
                        pinItem.PortName = PortName_;
                        pinItem.PinConfiguration = CP_Configuration[programmerIndex].PinConfiguration;
                        ComProgConfig_[programmerIndex].PortListPinConfiguration.Add(pinItem);
                        timesItem.ChargeTime = CP_Configuration[programmerIndex].ChargeTime;
                        timesItem.ProgramTime = CP_Configuration[programmerIndex].ProgramTime;
                        timesItem.ReChargeTime = CP_Configuration[programmerIndex].ReChargeTime;
                        ComProgConfig_[programmerIndex].PortListTimes.Add(timesItem);
                        changed = true;
                    }
                }
            }
            if (changed)
            {
                // The entry of the current port is written from the values in use, which came
                // from it. Every other entry, entry 0 among them, is written from the list.
                SaveConfiguration(PortName_);
            }
        }
    }
}
