/*
 * A blank Windows Forms window, 800 by 450 with font scaling, whose title comes from asu.cfx.FL();
 * Dispose also releases the component container that InitializeComponent creates.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Elsa.Services.Dispatcher
{
    public class InvakeDummyForm : Form
    {
        private System.ComponentModel.IContainer components;

        public InvakeDummyForm()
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = asu.cfx.FL();
        }
    }
}
