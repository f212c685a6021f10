using System;
using System.IO;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// Debian's chromium, headless, driven through its chromedriver (/usr/bin) by Selenium, with a profile folder of
	/// its own: a page is loaded, clicked and read with its scripts run, as a user's browser does.
	/// </summary>
	public sealed class Browser : IDisposable
	{
		readonly string profile = Path.Combine(Path.GetTempPath(), "chromium" + Guid.NewGuid().ToString("N"));
		public readonly ChromeDriver Driver;

		public Browser()
		{
			ChromeOptions options = new ChromeOptions { BinaryLocation = "/usr/bin/chromium" };
			options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run", "--disable-background-networking",
				"--disable-component-update", "--disable-sync", "--user-data-dir=" + profile);
			// the first request of a folder compiles its pages under Mono: minutes
			Driver = new ChromeDriver(ChromeDriverService.CreateDefaultService("/usr/bin", "chromedriver"), options, TimeSpan.FromMinutes(10));
			Driver.Manage().Timeouts().PageLoad = TimeSpan.FromMinutes(10);
		}

		/// <summary>Waits (up to five minutes) until the condition answers a value other than null or false.</summary>
		public T Until<T>(Func<IWebDriver, T> condition)
		{
			return new WebDriverWait(Driver, TimeSpan.FromMinutes(5)).Until(condition);
		}

		/// <summary>Waits (as Until) for the page's alert.</summary>
		public IAlert UntilAlert()
		{
			return Until(d => { try { return d.SwitchTo().Alert(); } catch (NoAlertPresentException) { return null; } });
		}

		/// <summary>Logs in on the site's login page as a user does.</summary>
		public void LogIn(int port, string user, string password)
		{
			Driver.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/Login.aspx");
			Driver.FindElement(By.Name("txtUsername")).SendKeys(user);
			Driver.FindElement(By.Name("txtPassword")).SendKeys(password);
			Driver.FindElement(By.Name("btnSubmit")).Click();
			Until(d => !d.Url.EndsWith("Login.aspx", StringComparison.OrdinalIgnoreCase));
		}

		public void Dispose()
		{
			Driver.Quit();
			try { Directory.Delete(profile, true); } catch { }
		}
	}
}
