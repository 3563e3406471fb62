/*
 * Shows a modal update-check dialog for the application over the parent form, then releases it.
 */
using System.Windows.Forms;

namespace CheckForUpdates
{
	public static class CheckForUpdates
	{
		public static void Check(Form parent, ApplicationInfo appInfo)
		{
			CheckUpdatesForm winCheckUpdate = new CheckUpdatesForm(appInfo);
			winCheckUpdate.ShowDialog(parent);
			// Forms shown with ShowDialog are not disposed on close.
			winCheckUpdate.Dispose();
		}
	}
}
