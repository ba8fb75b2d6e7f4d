/*
 * Builds the application's main menu at launch: one top-level item whose submenu holds a Quit item
 * with key equivalent "q" that terminates the shared application.
 */
using System;
using AppKit;
using Foundation;

namespace GarsaNo
{
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		public AppDelegate ()
		{

		}

		public override void DidFinishLaunching (NSNotification notification)
		{
            NSMenu mainMenu = new NSMenu();
            NSMenuItem appMenuItem = new NSMenuItem();
            mainMenu.AddItem(appMenuItem);
            NSMenu appMenu = new NSMenu();
            NSMenuItem quitTtem = new NSMenuItem("Quit " + NSProcessInfo.ProcessInfo.ProcessName, "q", delegate(object s, EventArgs e)
            {
                NSApplication.SharedApplication.Terminate(mainMenu);
            });
            appMenu.AddItem(quitTtem);
            // The submenu hangs on the first top-level item, which becomes the application menu
            // once MainMenu is assigned below.
            appMenuItem.Submenu = appMenu;
            NSApplication.SharedApplication.MainMenu = mainMenu;

		}
	}
}
