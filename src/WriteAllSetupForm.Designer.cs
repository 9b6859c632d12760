namespace ComProg
{
    partial class WriteAllSetupForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        System.Windows.Forms.CheckBox ChipEraseCheckBox;
        System.Windows.Forms.CheckBox WriteCodeCheckBox;
        System.Windows.Forms.CheckBox WriteEEPROMCheckBox;
        System.Windows.Forms.CheckBox WriteFuseCheckBox;
        System.Windows.Forms.CheckBox WriteLockCheckBox;
        System.Windows.Forms.CheckBox VerifyAllCheckBox;
        System.Windows.Forms.Button WriteAllFormButton;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WriteAllSetupForm));
            this.ChipEraseCheckBox = new System.Windows.Forms.CheckBox();
            this.WriteCodeCheckBox = new System.Windows.Forms.CheckBox();
            this.WriteEEPROMCheckBox = new System.Windows.Forms.CheckBox();
            this.WriteFuseCheckBox = new System.Windows.Forms.CheckBox();
            this.WriteLockCheckBox = new System.Windows.Forms.CheckBox();
            this.VerifyAllCheckBox = new System.Windows.Forms.CheckBox();
            this.WriteAllFormButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ChipEraseCheckBox
            // 
            this.ChipEraseCheckBox.AutoSize = true;
            this.ChipEraseCheckBox.Location = new System.Drawing.Point(30, 25);
            this.ChipEraseCheckBox.Name = "ChipEraseCheckBox";
            this.ChipEraseCheckBox.Size = new System.Drawing.Size(103, 20);
            this.ChipEraseCheckBox.TabIndex = 0;
            this.ChipEraseCheckBox.Text = "Chip Erase";
            this.ChipEraseCheckBox.UseVisualStyleBackColor = true;
            // 
            // WriteCodeCheckBox
            // 
            this.WriteCodeCheckBox.AutoSize = true;
            this.WriteCodeCheckBox.Location = new System.Drawing.Point(30, 65);
            this.WriteCodeCheckBox.Name = "WriteCodeCheckBox";
            this.WriteCodeCheckBox.Size = new System.Drawing.Size(104, 20);
            this.WriteCodeCheckBox.TabIndex = 1;
            this.WriteCodeCheckBox.Text = "Write Code";
            this.WriteCodeCheckBox.UseVisualStyleBackColor = true;
            // 
            // WriteEEPROMCheckBox
            // 
            this.WriteEEPROMCheckBox.AutoSize = true;
            this.WriteEEPROMCheckBox.Location = new System.Drawing.Point(30, 105);
            this.WriteEEPROMCheckBox.Name = "WriteEEPROMCheckBox";
            this.WriteEEPROMCheckBox.Size = new System.Drawing.Size(131, 20);
            this.WriteEEPROMCheckBox.TabIndex = 2;
            this.WriteEEPROMCheckBox.Text = "Write EEPROM";
            this.WriteEEPROMCheckBox.UseVisualStyleBackColor = true;
            // 
            // WriteFuseCheckBox
            // 
            this.WriteFuseCheckBox.AutoSize = true;
            this.WriteFuseCheckBox.Location = new System.Drawing.Point(30, 145);
            this.WriteFuseCheckBox.Name = "WriteFuseCheckBox";
            this.WriteFuseCheckBox.Size = new System.Drawing.Size(214, 20);
            this.WriteFuseCheckBox.TabIndex = 3;
            this.WriteFuseCheckBox.Text = "Write Configuration ( Fuse )";
            this.WriteFuseCheckBox.UseVisualStyleBackColor = true;
            // 
            // WriteLockCheckBox
            // 
            this.WriteLockCheckBox.AutoSize = true;
            this.WriteLockCheckBox.Location = new System.Drawing.Point(30, 185);
            this.WriteLockCheckBox.Name = "WriteLockCheckBox";
            this.WriteLockCheckBox.Size = new System.Drawing.Size(100, 20);
            this.WriteLockCheckBox.TabIndex = 4;
            this.WriteLockCheckBox.Text = "Write Lock";
            this.WriteLockCheckBox.UseVisualStyleBackColor = true;
            // 
            // VerifyAllCheckBox
            // 
            this.VerifyAllCheckBox.AutoSize = true;
            this.VerifyAllCheckBox.Location = new System.Drawing.Point(30, 225);
            this.VerifyAllCheckBox.Name = "VerifyAllCheckBox";
            this.VerifyAllCheckBox.Size = new System.Drawing.Size(89, 20);
            this.VerifyAllCheckBox.TabIndex = 5;
            this.VerifyAllCheckBox.Text = "Verify All";
            this.VerifyAllCheckBox.UseVisualStyleBackColor = true;
            // 
            // WriteAllFormButton
            // 
            this.WriteAllFormButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.WriteAllFormButton.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.WriteAllFormButton.Location = new System.Drawing.Point(105, 275);
            this.WriteAllFormButton.Name = "WriteAllFormButton";
            this.WriteAllFormButton.Size = new System.Drawing.Size(90, 27);
            this.WriteAllFormButton.TabIndex = 6;
            this.WriteAllFormButton.Text = "Save Set";
            this.WriteAllFormButton.UseVisualStyleBackColor = true;
            // 
            // WriteAllSetupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 329);
            this.Controls.Add(this.WriteAllFormButton);
            this.Controls.Add(this.VerifyAllCheckBox);
            this.Controls.Add(this.WriteLockCheckBox);
            this.Controls.Add(this.WriteFuseCheckBox);
            this.Controls.Add(this.WriteEEPROMCheckBox);
            this.Controls.Add(this.WriteCodeCheckBox);
            this.Controls.Add(this.ChipEraseCheckBox);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "WriteAllSetupForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Write All Setup";
            this.Load += new System.EventHandler(this.WriteAllSetupForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
