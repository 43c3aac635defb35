/*
 * Small popup window titled as compiling a knowledge base, with one progress bar that callers
 * drive through the public KBProgressBar field; it has no close, minimize or maximize buttons and
 * stays off the taskbar.
 */
using System.Collections.Generic;

namespace Ixlerex.Verbot4 {
	   public class ProgressBarPopup : System.Windows.Forms.Form {
         public System.Windows.Forms.ProgressBar KBProgressBar;
         private System.ComponentModel.Container components = null;

         public ProgressBarPopup() {
            InitializeComponent();
         }

         protected override void Dispose( bool disposing ) {
            if( disposing && components != null ) {
               components.Dispose();
            }
            base.Dispose( disposing );
         }
         #region Windows Form Designer generated code
         private void InitializeComponent() {
             this.KBProgressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // KBProgressBar
            // 
            this.KBProgressBar.Location = new System.Drawing.Point(8, 8);
            this.KBProgressBar.Name = "KBProgressBar";
            this.KBProgressBar.Size = new System.Drawing.Size(296, 23);
            this.KBProgressBar.TabIndex = 0;
            // 
            // ProgressBarPopup
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(312, 37);
            this.ControlBox = false;
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.KBProgressBar});
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressBarPopup";
            this.ShowInTaskbar = false;
            this.Text = "Compiling KnowledgeBase...";
            this.ResumeLayout(false);
        }
			#endregion
	   }
   }
