namespace TMRrecorder
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.labelAddress = new System.Windows.Forms.Label();
            this.textBoxAddress = new System.Windows.Forms.TextBox();
            this.labelPostData = new System.Windows.Forms.Label();
            this.textBoxPostData = new System.Windows.Forms.TextBox();
            this.buttonRecord = new System.Windows.Forms.Button();
            this.listBoxRecorded = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // labelAddress
            // 
            this.labelAddress.AutoSize = true;
            this.labelAddress.Location = new System.Drawing.Point(12, 15);
            this.labelAddress.Name = "labelAddress";
            this.labelAddress.Size = new System.Drawing.Size(45, 13);
            this.labelAddress.TabIndex = 0;
            this.labelAddress.Text = "Address";
            // 
            // textBoxAddress
            // 
            this.textBoxAddress.Location = new System.Drawing.Point(80, 12);
            this.textBoxAddress.Name = "textBoxAddress";
            this.textBoxAddress.Size = new System.Drawing.Size(460, 20);
            this.textBoxAddress.TabIndex = 1;
            // 
            // labelPostData
            // 
            this.labelPostData.AutoSize = true;
            this.labelPostData.Location = new System.Drawing.Point(12, 41);
            this.labelPostData.Name = "labelPostData";
            this.labelPostData.Size = new System.Drawing.Size(59, 13);
            this.labelPostData.TabIndex = 2;
            this.labelPostData.Text = "POST data";
            // 
            // textBoxPostData
            // 
            this.textBoxPostData.Location = new System.Drawing.Point(80, 38);
            this.textBoxPostData.Name = "textBoxPostData";
            this.textBoxPostData.Size = new System.Drawing.Size(460, 20);
            this.textBoxPostData.TabIndex = 3;
            // 
            // buttonRecord
            // 
            this.buttonRecord.Location = new System.Drawing.Point(546, 10);
            this.buttonRecord.Name = "buttonRecord";
            this.buttonRecord.Size = new System.Drawing.Size(75, 23);
            this.buttonRecord.TabIndex = 4;
            this.buttonRecord.Text = "Record";
            this.buttonRecord.UseVisualStyleBackColor = true;
            this.buttonRecord.Click += new System.EventHandler(this.buttonRecord_Click);
            // 
            // listBoxRecorded
            // 
            this.listBoxRecorded.FormattingEnabled = true;
            this.listBoxRecorded.Location = new System.Drawing.Point(12, 67);
            this.listBoxRecorded.Name = "listBoxRecorded";
            this.listBoxRecorded.Size = new System.Drawing.Size(609, 277);
            this.listBoxRecorded.TabIndex = 5;
            // 
            // Form1
            // 
            this.AcceptButton = this.buttonRecord;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(633, 356);
            this.Controls.Add(this.listBoxRecorded);
            this.Controls.Add(this.buttonRecord);
            this.Controls.Add(this.textBoxPostData);
            this.Controls.Add(this.labelPostData);
            this.Controls.Add(this.textBoxAddress);
            this.Controls.Add(this.labelAddress);
            this.Name = "Form1";
            this.Text = "TMRRecorderA";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelAddress;
        private System.Windows.Forms.TextBox textBoxAddress;
        private System.Windows.Forms.Label labelPostData;
        private System.Windows.Forms.TextBox textBoxPostData;
        private System.Windows.Forms.Button buttonRecord;
        private System.Windows.Forms.ListBox listBoxRecorded;
    }
}
