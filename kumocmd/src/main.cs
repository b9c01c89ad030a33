using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

using Microsoft.Win32;

using GarveNo.core;

namespace kumocmd
{
	/// <summary>
	/// Invisible form that hosts a background sync run: OnLoad starts the sync, and the timer polls
	/// it and closes the form when it finishes, which ends the Application.Run call in Main.
	/// </summary>
	public class SyncContainer : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer timer1;
		
		private GarveNo.core.UserSettings m_settings;
		private GarveNo.core.SyncTable m_syncTable;

		private GarveNo.core.SyncProcess syncProcess;

		/// <summary>
		/// Disposes the designer container, which also owns timer1.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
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
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // SyncContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SyncContainer";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SyncContainer";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

        }
		#endregion

		public SyncContainer(GarveNo.core.UserSettings settings,GarveNo.core.SyncTable syncTable)
		{

			m_settings = settings;
			m_syncTable = syncTable;

			// Settings and table are stored before InitializeComponent, so they are ready when
			// OnLoad later reads them.
			InitializeComponent();

			// Zero size together with the borderless, minimized, no-taskbar designer settings
			// keeps the window from appearing.
			this.Width = 0;
			this.Height = 0;
			
			this.Visible = false;


		}

		protected override void OnLoad(System.EventArgs e)
		{

			base.OnLoad(e);

			// Set again after base.OnLoad because showing the form through Application.Run makes
			// it visible.
			this.Visible = false;

			syncProcess = new GarveNo.core.SyncProcess();

			// Passes this form as the first argument, so the sync runs on a live window that stays
			// open until the timer closes it.
			syncProcess.RunAsync(this,
				m_syncTable,
				m_settings,
				m_settings.SYNCTASK_SHOWPROG,
				m_settings.SYNCTASK_MINPROGBOX,
				false
				);

			// Started only after RunAsync, so the first tick can't see a process that hasn't
			// started yet; the timer keeps its default 100 ms interval.
			timer1.Start();

		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{

			if (syncProcess.IsRunning() == false)
			{
				// Closing the main form returns control from Application.Run in Main.
				this.Close();
			}

		}

	}

	class Program
	{
        
        [STAThread]
        static void Main(string[] args)
        {
			try
			{

				string logfile = GetArgParam("/log",args);

				// The /config and /sync checks are independent, so with both flags the settings
				// dialog runs first and the sync starts only after the dialog closes.
				if (HasArgParam("/config",args) == true)
				{

					string settingsfile = GetArgParam("/config",args);

					
					{

						if (logfile != null)
						{
							GarveNo.core.Controller.SetLogging(logfile,100);
						}

						UserSettings settings =
						new UserSettings(settingsfile);

						Application.EnableVisualStyles();

						Controller controller = new Controller(new Context());
							
						Application.Run(new GarveNo.core.frmSettingsEx(settings,controller));

					}

				}

				if (HasArgParam("/sync",args) == true)
				{

					string settingsfile = GetArgParam("/sync",args);
					
					if (logfile != null)
					{
						GarveNo.core.Controller.SetLogging(logfile,100);
					}

					GarveNo.core.UserSettings settings =
						new GarveNo.core.UserSettings(settingsfile);

					GarveNo.core.SyncTable syncTable =
						new GarveNo.core.SyncTable(GarveNo.core.Controller.SyncTableFile);

					Application.EnableVisualStyles();
					Application.Run(new SyncContainer(settings,syncTable));

				}

			}
			catch (Exception ex)
			{

				// Any exception from either mode, including settings loading, is shown to the user
				// instead of ending the process unhandled.
				MessageBox.Show(ex.Message,"GarveNo - Error",MessageBoxButtons.OK,MessageBoxIcon.Error);

			}


        }

		/// <summary>
		/// Matches flags case-insensitively and returns the next argument; for {"/Sync","a.xml"} it
		/// returns "a.xml". A flag given as the last argument is ignored.
		/// </summary>
		private static string GetArgParam(string flag, string[] args)
		{

			for (int i=0; i<args.Length; i++)
			{
				if (args[i] != null && args[i].ToUpper() == flag.ToUpper() && i<args.Length-1)
				{
					return args[i+1];
				}
			}

			return null;

		}

		private static bool HasArgParam(string flag, string[] args)
		{

			for (int i=0; i<args.Length; i++)
			{
				// Uses the same rule as GetArgParam, so a trailing flag with no value counts as
				// absent.
				if (args[i] != null && args[i].ToUpper() == flag.ToUpper() && i<args.Length-1)
				{
					return true;
				}
			}

			return false;

		}

    }

}
