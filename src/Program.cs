using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
/// <summary>
/// The setup window. With no arguments it installs into the chosen folder; with --remove "folder", as
/// Register writes the uninstall entry, it removes the installation there. A failed call leaves Retry,
/// which runs the same call again, so Install resumes the partial download.
/// </summary>
public sealed class SetupWindow:Form {
 public readonly TextBox Folder=new TextBox{Left=12,Top=12,Width=460};public readonly CheckBox Desktop=new CheckBox{Left=12,Top=40,Width=460,Text="Create a desktop shortcut",Checked=true};public readonly Label Status=new Label{Left=12,Top=68,Width=460,Height=40};public readonly ProgressBar Bar=new ProgressBar{Left=12,Top=112,Width=460};public readonly Button Run=new Button{Left=316,Top=144,Width=75},Cancel=new Button{Left=397,Top=144,Width=75,Text="Cancel"};CancellationTokenSource source;
 public SetupWindow(string[] args){var remove=args.Length==2&&args[0]=="--remove";Text="Ontolo Setup";ClientSize=new System.Drawing.Size(484,180);Folder.Text=remove?args[1]:Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Tortelix","Ontolo");Folder.ReadOnly=remove;Desktop.Visible=!remove;Run.Text=remove?"Remove":"Install";Controls.AddRange(new Control[]{Folder,Desktop,Status,Bar,Run,Cancel});
  Run.Click+=delegate{if(Run.Text=="Close"){Close();return;}source=new CancellationTokenSource();var engine=new InstallEngine(source.Token,(text,percent)=>BeginInvoke((Action)delegate{Status.Text=text;Bar.Value=percent;}));var root=Folder.Text;var desktop=Desktop.Checked;Run.Enabled=false;Task.Run(()=>{if(remove)engine.Remove(root);else engine.Install(root,desktop);}).ContinueWith(t=>BeginInvoke((Action)delegate{source=null;Run.Enabled=true;if(t.Exception!=null){Status.Text=t.Exception.InnerException.Message;Run.Text="Retry";}else Run.Text="Close";}));};
  Cancel.Click+=delegate{if(source!=null)source.Cancel();else Close();};}
 [STAThread] public static void Main(string[] args){Application.Run(new SetupWindow(args));}
}
