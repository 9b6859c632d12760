namespace ComProg
{
    partial class ComProgForm : System.Windows.Forms.Form
    {}
}
