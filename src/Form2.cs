/*
 * Empty 800×450 window whose components container is created at initialization and disposed with
 * the form.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Windows.Forms;

namespace PulsarNetUpdater;

public class Form2: Form
{
    public Form2()
    {
        InitializeComponent();
    }
    protected override void Dispose(bool disposing)
    {
        // Disposes the container only on explicit disposal, not from a finalizer.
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
        this.Text = "Form1";

    }

    private System.ComponentModel.IContainer? components;
}
