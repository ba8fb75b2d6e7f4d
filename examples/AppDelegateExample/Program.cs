// Does Cocoa's part for AppDelegate and no more: creates the delegate, calls DidFinishLaunching,
// prints the main menu and activates the item whose key the user types. Quit ends it.
using System;
using AppKit;
using Foundation;

namespace GarsaNo.Examples
{
    static class Program
    {
        static void Main()
        {
            bool terminated = false;
            NSApplication.SharedApplication.WillTerminate += (sender, e) => terminated = true;
            new AppDelegate().DidFinishLaunching(new NSNotification());

            NSMenu mainMenu = NSApplication.SharedApplication.MainMenu;
            foreach (NSMenuItem menu in mainMenu.Items)
                foreach (NSMenuItem item in menu.Submenu.Items)
                    Console.WriteLine(item.Title + "  [" + item.KeyEquivalent + "]");

            string key;
            while (!terminated && (key = Console.ReadLine()) != null)
                foreach (NSMenuItem menu in mainMenu.Items)
                    for (int i = 0; i < menu.Submenu.Items.Length; i++)
                        if (menu.Submenu.Items[i].KeyEquivalent == key.Trim())
                            menu.Submenu.PerformActionForItem(i);
        }
    }
}
