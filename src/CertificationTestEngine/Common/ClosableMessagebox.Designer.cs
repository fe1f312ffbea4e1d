namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Common
{
    partial class ClosableMessagebox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label EventMessage;
        private System.Windows.Forms.Button BtnCancel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.EventMessage = new System.Windows.Forms.Label();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // EventMessage
            // 
            this.EventMessage.AutoSize = true;
            this.EventMessage.BackColor = System.Drawing.SystemColors.Control;
            this.EventMessage.Location = new System.Drawing.Point(7, 23);
            this.EventMessage.MaximumSize = new System.Drawing.Size(430, 0);
            this.EventMessage.Name = "EventMessage";
            this.EventMessage.Size = new System.Drawing.Size(0, 13);
            this.EventMessage.TabIndex = 0;
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(347, 47);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new System.Drawing.Size(75, 23);
            this.BtnCancel.TabIndex = 1;
            this.BtnCancel.Text = "Cancel";
            this.BtnCancel.UseVisualStyleBackColor = true;
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancelClick);
            // 
            // ClosableMessagebox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(434, 82);
            this.ControlBox = false;
            this.Controls.Add(this.BtnCancel);
            this.Controls.Add(this.EventMessage);
            this.Resize += new System.EventHandler(this.ClosableMessagebox_Resize);
            this.Name = "ClosableMessagebox";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
