/*
 * Declares the web application's HttpApplication class. Its constructor builds a component
 * container through InitializeComponent. Every application and session lifecycle handler is empty,
 * so requests, errors and session events run with default ASP.NET behaviour.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;

namespace msecMonitor
{
	public class Global : System.Web.HttpApplication
	{
		private System.ComponentModel.IContainer components = null;

		public Global()
		{
			InitializeComponent();
		}	
		
		protected void Application_Start(Object sender, EventArgs e)
		{
		}
 
		protected void Session_Start(Object sender, EventArgs e)
		{
		}
 
		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(object sender, EventArgs e)
		{

		}

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{

		}
			

		/// <summary>
		/// Runs from the constructor, so the container exists before any lifecycle event is raised.
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		

	}
}
