// Stand-in for the AppKit and Foundation members that AppDelegate calls. The host (Cocoa, or the
// example in examples/) creates the delegate, calls DidFinishLaunching and activates menu items.
using System;
using System.Collections.Generic;
using System.IO;
using Foundation;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class NSObject { }

    public class NSNotification : NSObject { }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();
        /// <summary>The name of the program that was started, without its extension.</summary>
        public string ProcessName { get { return Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]); } }
    }
}

namespace AppKit
{
    public abstract class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
    }

    public class NSMenu : NSObject
    {
        readonly List<NSMenuItem> items = new List<NSMenuItem>();
        public NSMenuItem[] Items { get { return items.ToArray(); } }
        public void AddItem(NSMenuItem newItem) { items.Add(newItem); }
        /// <summary>Does what a click on the item at this index does: raises its Activated event.</summary>
        public void PerformActionForItem(int index) { items[index].Activate(); }
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem() : this("", "", null) { }
        public NSMenuItem(string title, string charCode, EventHandler handler)
        {
            Title = title;
            KeyEquivalent = charCode;
            Activated += handler;
        }
        public string Title { get; set; }
        public string KeyEquivalent { get; set; }
        public NSMenu Submenu { get; set; }
        public event EventHandler Activated;
        internal void Activate() { Activated?.Invoke(this, EventArgs.Empty); }
    }

    public class NSApplication : NSObject
    {
        public static NSApplication SharedApplication { get; } = new NSApplication();
        public NSMenu MainMenu { get; set; }
        /// <summary>Raised by Terminate; the host ends the program on it.</summary>
        public event EventHandler WillTerminate;
        public void Terminate(NSObject sender) { WillTerminate?.Invoke(sender, EventArgs.Empty); }
    }
}
