/*
 * A dialog that shows a chip's lock bytes as hex and lets the user edit bit fields in them through
 * drop-down lists described by XML nodes from ChipConfiguration. On load it copies
 * ComProgExe.ChipLockData into a working array and then makes two passes over the combo boxes. The
 * first pass decodes each box's field value from the bytes and parks it in the box's MaxLength.
 * The second fills the box's list and selects that value. After that, each selection change
 * refills the boxes that depend on the changed one and rebuilds the working bytes from Default,
 * the box fields and the masks, and Set hands the working array back to ComProgExe.ChipLockData.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ComProg
{
    /// <summary>
    /// Boxes are bound to XML by name: each box reads the child element called its own name plus
    /// "Select", so Box3 uses Box3Select.
    /// </summary>
    public class ChipLockForm : Form
    {
        private IContainer components;
        /// <summary>
        /// Box1 to Box10 start hidden and disabled; only the XML passes run on load show and enable
        /// them.
        /// </summary>
        private ComboBox Box1;
        private ComboBox Box2;
        private ComboBox Box3;
        private ComboBox Box4;
        private ComboBox Box5;
        private ComboBox Box6;
        private ComboBox Box7;
        private ComboBox Box10;
        private TextBox ChipLockTextBox;
        private Button ChipLockSetButton;
        private ComboBox Box8;
        private ComboBox Box9;

        public ChipLockForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Box1 to Box9 stack 35 pixels apart from y 10, and Box10 sits between the text box and
        /// the Set button on the bottom row.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChipLockForm));
            this.Box1 = new ComboBox();
            this.Box2 = new ComboBox();
            this.Box3 = new ComboBox();
            this.Box4 = new ComboBox();
            this.Box5 = new ComboBox();
            this.Box6 = new ComboBox();
            this.Box7 = new ComboBox();
            this.Box10 = new ComboBox();
            this.ChipLockTextBox = new TextBox();
            this.ChipLockSetButton = new Button();
            this.Box8 = new ComboBox();
            this.Box9 = new ComboBox();
            this.SuspendLayout();
            // 
            // Box1
            // 
            this.Box1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Box1.Enabled = false;
            this.Box1.FormattingEnabled = true;
            this.Box1.Location = new Point(30, 10);
            this.Box1.Margin = new Padding(4);
            this.Box1.Name = "Box1";
            this.Box1.Size = new Size(570, 24);
            this.Box1.TabIndex = 0;
            this.Box1.Visible = false;
            // 
            // Box2
            // 
            this.Box2.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Box2.Enabled = false;
            this.Box2.FormattingEnabled = true;
            this.Box2.Location = new Point(30, 45);
            this.Box2.Name = "Box2";
            this.Box2.Size = new Size(570, 24);
            this.Box2.TabIndex = 1;
            this.Box2.Visible = false;
            // 
            // Box3
            // 
            this.Box3.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Box3.Enabled = false;
            this.Box3.FormattingEnabled = true;
            this.Box3.Location = new Point(30, 80);
            this.Box3.Name = "Box3";
            this.Box3.Size = new Size(570, 24);
            this.Box3.TabIndex = 2;
            this.Box3.Visible = false;
            // 
            // Box4
            // 
            this.Box4.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Box4.Enabled = false;
            this.Box4.FormattingEnabled = true;
            this.Box4.Location = new Point(30, 115);
            this.Box4.Name = "Box4";
            this.Box4.Size = new Size(570, 24);
            this.Box4.TabIndex = 3;
            this.Box4.Visible = false;
            // 
            // Box5
            // 
            this.Box5.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Box5.Enabled = false;
            this.Box5.FormattingEnabled = true;
            this.Box5.Location = new Point(30, 150);
            this.Box5.Name = "Box5";
            this.Box5.Size = new Size(570, 24);
            this.Box5.TabIndex = 4;
            this.Box5.Visible = false;
            // 
            // Box6
            // 
            this.Box6.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Box6.Enabled = false;
            this.Box6.FormattingEnabled = true;
            this.Box6.Location = new Point(30, 185);
            this.Box6.Name = "Box6";
            this.Box6.Size = new Size(570, 24);
            this.Box6.TabIndex = 5;
            this.Box6.Visible = false;
            // 
            // Box7
            // 
            this.Box7.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Box7.Enabled = false;
            this.Box7.FormattingEnabled = true;
            this.Box7.Location = new Point(30, 220);
            this.Box7.Name = "Box7";
            this.Box7.Size = new Size(570, 24);
            this.Box7.TabIndex = 6;
            this.Box7.Visible = false;
            // 
            // Box10
            // 
            this.Box10.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Box10.Enabled = false;
            this.Box10.FormattingEnabled = true;
            this.Box10.Location = new Point(180, 325);
            this.Box10.Name = "Box10";
            this.Box10.Size = new Size(280, 24);
            this.Box10.TabIndex = 7;
            this.Box10.Visible = false;
            // 
            // ChipLockTextBox
            // 
            this.ChipLockTextBox.Location = new Point(30, 326);
            this.ChipLockTextBox.Name = "ChipLockTextBox";
            this.ChipLockTextBox.ReadOnly = true;
            this.ChipLockTextBox.Size = new Size(120, 22);
            this.ChipLockTextBox.TabIndex = 8;
            this.ChipLockTextBox.TextAlign = HorizontalAlignment.Center;
            // 
            // ChipLockSetButton
            // 
            this.ChipLockSetButton.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.ChipLockSetButton.ImageAlign = ContentAlignment.TopCenter;
            this.ChipLockSetButton.Location = new Point(500, 324);
            this.ChipLockSetButton.Name = "ChipLockSetButton";
            this.ChipLockSetButton.Size = new Size(100, 26);
            this.ChipLockSetButton.TabIndex = 9;
            this.ChipLockSetButton.Text = "Set";
            this.ChipLockSetButton.UseVisualStyleBackColor = true;
            // 
            // Box8
            // 
            this.Box8.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Box8.Enabled = false;
            this.Box8.FormattingEnabled = true;
            this.Box8.Location = new Point(30, 255);
            this.Box8.Name = "Box8";
            this.Box8.Size = new Size(570, 24);
            this.Box8.TabIndex = 10;
            this.Box8.Visible = false;
            // 
            // Box9
            // 
            this.Box9.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Box9.Enabled = false;
            this.Box9.FormattingEnabled = true;
            this.Box9.Location = new Point(30, 290);
            this.Box9.Name = "Box9";
            this.Box9.Size = new Size(570, 24);
            this.Box9.TabIndex = 11;
            this.Box9.Visible = false;
            // 
            // ChipLockForm
            // 
            this.AutoScaleDimensions = new SizeF(9F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(632, 367);
            this.Controls.Add(this.Box9);
            this.Controls.Add(this.Box8);
            this.Controls.Add(this.ChipLockSetButton);
            this.Controls.Add(this.ChipLockTextBox);
            this.Controls.Add(this.Box10);
            this.Controls.Add(this.Box7);
            this.Controls.Add(this.Box6);
            this.Controls.Add(this.Box5);
            this.Controls.Add(this.Box4);
            this.Controls.Add(this.Box3);
            this.Controls.Add(this.Box2);
            this.Controls.Add(this.Box1);
            this.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.Name = "ChipLockForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Chip Lock";
            this.Load += new EventHandler(this.ChipLockForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Working copy of the lock bytes; it is a separate array until Set assigns it, so closing
        /// the form any other way leaves ComProgExe.ChipLockData as it was.
        /// </summary>
        private byte[] tempChipLockData_;

        private void ChipLockForm_Load(object sender, EventArgs e)
        {
            // A null or empty source closes the form before any box is filled, so the code below
            // can index the array.
            if (ComProgExe.ChipLockData == null)
            {
                Close();
                return;
            }

            if (ComProgExe.ChipLockData.Length > 0)
            {
                tempChipLockData_ = new byte[ComProgExe.ChipLockData.Length];
            }
            else
            {
                Close();
                return;
            }

            // Copies each byte and builds the text as two-digit hex joined by ", ", e.g. {0x3F,
            // 0x00} shows "3F, 00".
            for (byte i = 0; i < ComProgExe.ChipLockData.Length; i++)
            {
                tempChipLockData_[i] = ComProgExe.ChipLockData[i];
                if (i > 0)
                {
                    ChipLockTextBox.Text += ", ";
                }
                ChipLockTextBox.Text += tempChipLockData_[i].ToString("X2");
            }

            // Without a base XML node the boxes stay hidden and Set gets no handler, so the form
            // only shows the bytes.
            if (ChipConfiguration.ChipBaseLockTextXmlNode != null)
            {
                this.Text = this.Text + " ( " + ComProgExe.ChipName + " ) ";

                FindComboBox_in_Xml_SetVisible_GetSelectedIndex();
                FindComboBox_in_Xml_LoadItems_SetSelectedIndex_Enable();
                // Handlers are attached only after both passes, so selecting the loaded values
                // does not rebuild the bytes; the working array keeps the copied values until the
                // first change.
                foreach (Control c in this.Controls)
                {
                    if (c.GetType() == typeof(ComboBox))
                    {
                        ((ComboBox)c).SelectedIndexChanged += BoxN_SelectedIndexChanged;
                    }
                }
                // Set acts on MouseDown, so any mouse button triggers it and keyboard activation
                // does not.
                ChipLockSetButton.MouseDown += ChipLockSetButton_MouseDown;
            }
        }

        void BoxN_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox b = (ComboBox)sender;
            // The text after "Box" is the box number, e.g. "10" for Box10; dependent boxes are
            // refilled first so the rebuild sees their new lists and selections.
            FindVolatile_ComboBox_Update(b.Name.Substring(3), (byte)b.SelectedIndex);
            Set_New_tempChipLockData();
        }

        void ChipLockSetButton_MouseDown(object sender, MouseEventArgs e)
        {
            // The working array itself is handed over, not a copy.
            ComProgExe.ChipLockData = tempChipLockData_;
            Close();
        }

        /// <summary>
        /// First pass: for each box with an Offset and a TextSelection, decodes the field from the
        /// lock bytes and makes the box visible. Offset is a bit number: byte Offset &gt;&gt; 3,
        /// shift Offset &amp; 7. Example: Offset 13 with byte 1 equal to 0xC0 and four SelectString
        /// entries gives 0xC0 &gt;&gt; 5 = 6, masked by FieldMask_(3) = 3, so the value is 2. The
        /// value waits in MaxLength until the second pass reads it.
        /// </summary>
        private void FindComboBox_in_Xml_SetVisible_GetSelectedIndex()
        {
            byte count = 0, x, y;
            XmlNode chipLockNode = null, x1 = null;
            XmlNodeList x2 = null;
            XmlNode chipLockNode1 = null;

            chipLockNode1 = ChipConfiguration.ChipBaseLockTextXmlNode;

            // An update node whose Reference is "OFF" replaces the base node; otherwise the base
            // node is used even when an update node exists.
            if (ChipConfiguration.ChipBaseLockTextUpdateXmlNode != null)
            {
                chipLockNode = ChipConfiguration.ChipBaseLockTextUpdateXmlNode;

                if (chipLockNode.Attributes.GetNamedItem("Reference") != null)
                {                    
                    if (chipLockNode.Attributes.GetNamedItem("Reference").Value == "OFF")
                    {
                        chipLockNode1 = ChipConfiguration.ChipBaseLockTextUpdateXmlNode;
                    }
                }
            }
            

            foreach(Control c in Controls)
            {
                if (c.GetType() == typeof(ComboBox))
                {
                    ComboBox comboBox = (ComboBox)c;
                    // The XmlNodeList indexer gives null when nothing matches, so a box without a
                    // matching element stays hidden.
                    chipLockNode = chipLockNode1.SelectNodes(comboBox.Name + "Select")[0];
                    
                    if (chipLockNode != null)
                    {
                        if (chipLockNode.Attributes.GetNamedItem("Offset") != null)
                        {
                            x1 = chipLockNode.SelectNodes("TextSelection")[0];
                            if (x1 != null)
                            {
                                try
                                {
                                    count = 0;
                                    // Only the first TextSelection is counted here, whichever list
                                    // the second pass loads later.
                                    x2 = x1.SelectNodes("SelectString");
                                    count = (byte)x2.Count;

                                    // A non-numeric or out-of-range Offset throws here, and the
                                    // catch leaves the box hidden.
                                    y = Convert.ToByte(chipLockNode.Attributes.GetNamedItem("Offset").Value);
                                    x = 0;
                                    // A field whose byte lies past the end of the data decodes as
                                    // 0 but is still shown.
                                    if (ComProgExe.ChipLockData.Length > y >> 3)
                                    {
                                        x = ComProgExe.ChipLockData[y >> 3];
                                        x >>= y & 7;
                                        // With one entry no mask is applied and the whole
                                        // shifted byte is kept.
                                        if (count > 1)
                                        {
                                            count--;
                                            x &= (byte)FieldMask_(count);
                                        }
                                    }
                                    comboBox.MaxLength = x;
                                    comboBox.Visible = true;
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }
            }    
        }

        /// <summary>
        /// Second pass over visible boxes: loads the item list and selects the value parked in
        /// MaxLength. Items come from the base node's element, or from the update node's element of
        /// the same name when that exists; Reference is not consulted here.
        /// </summary>
        private void FindComboBox_in_Xml_LoadItems_SetSelectedIndex_Enable()
        {
            XmlNode chipLockNode = null;
            XmlNode chipLockNode1 = null;
            XmlNodeList x1 = null;
            string itemText;
            byte volatileindex;

            foreach (Control c in Controls)
            {
                if (c.GetType() == typeof(ComboBox))
                {
                    ComboBox comboBox = (ComboBox)c;
                    if (comboBox.Visible)
                    {
                        chipLockNode = ChipConfiguration.ChipBaseLockTextXmlNode.SelectNodes(comboBox.Name + "Select")[0];

                        // chipLockNode1 is only reassigned when an update node exists; otherwise
                        // it stays null for every box.
                        if (ChipConfiguration.ChipBaseLockTextUpdateXmlNode != null)
                        {
                            chipLockNode1 = ChipConfiguration.ChipBaseLockTextUpdateXmlNode.SelectNodes(comboBox.Name + "Select")[0];
                        }

                        if (chipLockNode != null)
                        {
                            // NOT Volatile
                            if (chipLockNode.Attributes.GetNamedItem("Volatile") == null)
                            {
                                if (chipLockNode1 != null)
                                {
                                    chipLockNode1 = chipLockNode1.SelectNodes("TextSelection")[0];
                                }
                                chipLockNode = chipLockNode.SelectNodes("TextSelection")[0];
                            }
                            // Volatile
                            else
                            {
                                // A Volatile attribute names another box by number, and that box's
                                // decoded value picks which TextSelection supplies this list.
                                // Example: Volatile "2" with Box2 holding 1 loads the second
                                // TextSelection. An empty or unparsable value uses the first list,
                                // and if no visible box has that number the number itself is used
                                // as the index.
                                volatileindex = 0;
                                try
                                {
                                    if (chipLockNode.Attributes.GetNamedItem("Volatile").Value != "")
                                    {
                                        volatileindex = Convert.ToByte(chipLockNode.Attributes.GetNamedItem("Volatile").Value);
                                    }
                                    if (volatileindex > 0)
                                    {
                                        // Controls are enumerated in the order added, Box9, Box8,
                                        // Box10, then Box7 down to Box1, and MaxLength is read as
                                        // it stands at that point.
                                        foreach (Control c1 in Controls)
                                        {
                                            if (c1.GetType() == typeof(ComboBox))
                                            {
                                                ComboBox comboBox1 = (ComboBox)c1;
                                                if (comboBox1.Visible)
                                                {
                                                    if (comboBox1.Name == "Box" + volatileindex.ToString())
                                                    {
                                                        volatileindex = (byte)comboBox1.MaxLength;
                                                        break;
                                                    }
                                                }
                                            }
                                        }    
                                    }                                    
                                }
                                catch
                                {

                                }
                                // An index past the last TextSelection yields null, and the box
                                // then gets no items and stays disabled.
                                chipLockNode = chipLockNode.SelectNodes("TextSelection")[volatileindex];
                                if (chipLockNode1 != null)
                                {
                                    chipLockNode1 = chipLockNode1.SelectNodes("TextSelection")[volatileindex];
                                }
                            }
                        }

                        if (chipLockNode != null)
                        {
                            x1 = chipLockNode.ChildNodes;
                            if (chipLockNode1 != null)
                            {
                                x1 = chipLockNode1.ChildNodes;
                            }
                            foreach (XmlNode x in x1)
                            {
                                if (x.Name == "SelectString")
                                {
                                    if (x.Attributes.GetNamedItem("Value") != null)
                                    {
                                        itemText = x.Attributes.GetNamedItem("Value").Value;

                                        comboBox.Items.Add(itemText);

                                        // One item longer than 75 characters switches the whole
                                        // box to an 8-point font of the same family.
                                        if (itemText.Length > 75)
                                        {
                                            comboBox.Font = new Font(comboBox.Font.FontFamily, 8);
                                        }
                                    }
                                }
                            }

                            // If the decoded value has no matching item, the box stays visible but
                            // disabled with no selection, and the rebuild skips it; once used,
                            // MaxLength is reset to 0.
                            if (comboBox.MaxLength < comboBox.Items.Count)
                            {
                                comboBox.SelectedIndex = comboBox.MaxLength;
                                comboBox.MaxLength = 0;
                                comboBox.Enabled = true;
                            }
                        }
                    }
                }
            }  
        }

        /// <summary>
        /// Rebuilds the hex text from the working array in the same form as at load.
        /// </summary>
        private void Update_ChipLockTextBox()
        {
            ChipLockTextBox.Clear();

            for (byte i = 0; i < tempChipLockData_.Length; i++)
            {
                if (i > 0)
                {
                    ChipLockTextBox.Text += ", ";
                }
                ChipLockTextBox.Text += tempChipLockData_[i].ToString("X2");
            }
        }

        /// <summary>
        /// Rebuilds the whole array on every call: zero, then Default, then each enabled box's
        /// field, then MaskOR and MaskAND. The three attributes are decimal 32-bit integers spread
        /// little-endian over the bytes; e.g. Default 4660 (0x1234) gives byte 0 = 0x34 and byte 1
        /// = 0x12. A value that fails to parse is ignored, leaving 0 for Default and MaskOR and -1
        /// for MaskAND.
        /// </summary>
        private void Set_New_tempChipLockData()
        {
            byte x, y;
            int mask_or, mask_and;
            XmlNode chipLockNode = null, chipLockNode1 = null;

            mask_or = 0;
            mask_and = -1;

            chipLockNode = ChipConfiguration.ChipBaseLockTextXmlNode;

            // Same node choice as the first pass: the update node only when its Reference is
            // "OFF".
            if (ChipConfiguration.ChipBaseLockTextUpdateXmlNode != null)
            {
                chipLockNode1 = ChipConfiguration.ChipBaseLockTextUpdateXmlNode;

                if (chipLockNode1.Attributes.GetNamedItem("Reference") != null)
                {                    
                    if (chipLockNode1.Attributes.GetNamedItem("Reference").Value == "OFF")
                    {
                        chipLockNode = ChipConfiguration.ChipBaseLockTextUpdateXmlNode;
                    }
                }
            }

            chipLockNode1 = chipLockNode;

            if (chipLockNode1 == null)
            {
                return;
            }

            // Clearing first means bits not set by Default, a box or MaskOR end up 0 rather than
            // keeping the values read at load.
            for (x = 0; x < tempChipLockData_.Length; x++)
            {
                tempChipLockData_[x] = 0;
            }

            if (chipLockNode1.Attributes.GetNamedItem("Default") != null)
            {
                try
                {
                    mask_or = Convert.ToInt32(chipLockNode1.Attributes.GetNamedItem("Default").Value);
                    for (x = 0; x < tempChipLockData_.Length; x++)
                    {
                        tempChipLockData_[x] = (byte)(mask_or >> Math.Min(x * 8, 31));
                    }
                }
                catch
                {

                }
            }    
            
            // Default only sets the starting bytes; without MaskOR nothing is ORed in at the end,
            // so a box can clear a bit that Default sets.
            mask_or = 0;
            if (chipLockNode1.Attributes.GetNamedItem("MaskOR") != null)
            {
                try
                {
                    mask_or = Convert.ToInt32(chipLockNode1.Attributes.GetNamedItem("MaskOR").Value);
                }
                catch
                {

                }
            }

            if (chipLockNode1.Attributes.GetNamedItem("MaskAND") != null)
            {
                try
                {
                    mask_and = Convert.ToInt32(chipLockNode1.Attributes.GetNamedItem("MaskAND").Value);
                }
                catch
                {

                }
            }
            
            foreach (Control c in Controls)
            {
                if (c.GetType() == typeof(ComboBox))
                {
                    ComboBox comboBox = (ComboBox)c;

                    if (comboBox.Enabled)
                    {
                                                
                        chipLockNode1 = chipLockNode.SelectNodes(comboBox.Name + "Select")[0];

                        if (chipLockNode1 != null)
                        {
                            if (chipLockNode1.Attributes.GetNamedItem("Offset") != null)
                            {
                                try
                                {
                                    y = Convert.ToByte(chipLockNode1.Attributes.GetNamedItem("Offset").Value);
                                    // Boxes with fewer than two items are not written, so their
                                    // bits keep what Default set. The field width follows the
                                    // box's current item count, which for a dependent box is the
                                    // count of its current list.
                                    if (tempChipLockData_.Length > y >> 3 && comboBox.Items.Count > 1)
                                    {
                                        // Clears the field before OR-ing in the selection.
                                        // Example: 4 items at Offset 13 means byte 1, shift 5 and
                                        // mask 0x60, so the kept bits are 0x9F; SelectedIndex 2
                                        // then ORs in 0x40. The byte casts drop bits shifted past
                                        // bit 7, so only the part inside byte y >> 3 is written.
                                        x = (byte) ~ (FieldMask_(comboBox.Items.Count - 1) << (y & 7));
                                        tempChipLockData_[y >> 3] &= x;
                                        tempChipLockData_[y >> 3] |= (byte)(comboBox.SelectedIndex << (y & 7));
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }                        
                    }
                }
            }
            
            // The masks are applied last, so they override any box selection. Each byte is ORed
            // with its 8 bits of MaskOR, then ANDed with its 8 bits of MaskAND; the default -1
            // keeps every bit. Bytes past the fourth take the sign bits of the masks.
            for (x = 0; x < tempChipLockData_.Length; x++)
            {
                tempChipLockData_[x] |= (byte)(mask_or >> Math.Min(8 * x, 31));
                tempChipLockData_[x] &= (byte)(mask_and >> Math.Min(8 * x, 31));
            }
            
            Update_ChipLockTextBox();            
        }


        /// <summary>
        /// The mask of a field whose highest value is MaxValue_: it covers every bit of that value,
        /// so 1 gives 1, 2 or 3 give 3, 4 to 7 give 7.
        /// </summary>
        private static int FieldMask_(int MaxValue_)
        {
            // Example: 5 gives 5 | 2 | 1 = 7.
            return MaxValue_ | MaxValue_ >> 1 | MaxValue_ >> 2;
        }

        /// <summary>
        /// Refills a dependent box from the node at position VolatileIndex_ among all child nodes
        /// of its Select element, and keeps its previous selection when the new list is long
        /// enough. Example: selection 3 and a new list of two items leave the box disabled, so its
        /// field is no longer written. A previous SelectedIndex of -1 becomes 255 in the byte cast
        /// and so is never kept.
        /// </summary>
        private void UpdateVolatileComboBox(XmlNode BoxXmlNode_, ComboBox VolatileBox_, byte VolatileIndex_)
        {
            XmlNodeList x1 = null;
            byte previousIndex;
            previousIndex = (byte)VolatileBox_.SelectedIndex;
            VolatileBox_.Items.Clear();
            x1 = BoxXmlNode_.ChildNodes;
            if (x1 != null)
            {
                x1 = x1.Item(VolatileIndex_)?.ChildNodes;
                if (x1 != null)
                {
                    foreach (XmlNode x in x1)
                    {
                        if (x.Name == "SelectString")
                        {
                            if (x.Attributes.GetNamedItem("Value") != null)
                            {
                                VolatileBox_.Items.Add(x.Attributes.GetNamedItem("Value").Value);
                            }
                        }
                    }
                    if (VolatileBox_.Items.Count > previousIndex)
                    {
                        // Assigning the index after Clear raises SelectedIndexChanged for this
                        // box, so its own dependents are refilled and the bytes rebuilt as well.
                        VolatileBox_.SelectedIndex = previousIndex;
                        VolatileBox_.Enabled = true;
                        return;
                    }
                }
            }
            VolatileBox_.Enabled = false;
        }
       
        /// <summary>
        /// Refills every box whose Select element has a Volatile value equal to BoxNumber_, the
        /// number of the box just changed, using BoxIndex_ as the list position. The Volatile text
        /// is compared as a string, so it must match exactly, e.g. "10" for Box10.
        /// </summary>
        private void FindVolatile_ComboBox_Update(string BoxNumber_, byte BoxIndex_)
        {
            ComboBox comboBox;
            XmlNode chipLockNode = ChipConfiguration.ChipBaseLockTextXmlNode;
            XmlNode chipLockNode1;

            // Node choice follows the same Reference rule as the first pass.
            if (ChipConfiguration.ChipBaseLockTextUpdateXmlNode != null)
            {
                chipLockNode1 = ChipConfiguration.ChipBaseLockTextUpdateXmlNode;

                if (chipLockNode1.Attributes.GetNamedItem("Reference") != null)
                {                    
                    if (chipLockNode1.Attributes.GetNamedItem("Reference").Value == "OFF")
                    {
                        chipLockNode = ChipConfiguration.ChipBaseLockTextUpdateXmlNode;
                    }
                }
            }

            foreach (Control c in Controls)
            {
                chipLockNode1 = null;
                if (c.GetType() == typeof(ComboBox))
                {
                    comboBox = (ComboBox)c;
                    chipLockNode1 = chipLockNode.SelectNodes(comboBox.Name + "Select")[0];
                    
                    if (chipLockNode1 != null)
                    {
                        if (chipLockNode1.Attributes.GetNamedItem("Volatile") != null)
                        {
                            if (chipLockNode1.Attributes.GetNamedItem("Volatile").Value == BoxNumber_)
                            {
                                // An update node's list is used where it has one, as at load.
                                XmlNode update_ = ChipConfiguration.ChipBaseLockTextUpdateXmlNode?.SelectNodes(comboBox.Name + "Select")[0];
                                UpdateVolatileComboBox(update_ ?? chipLockNode1, comboBox, BoxIndex_);
                            }
                        }
                    }
                }
            }

        }        
    }
}
