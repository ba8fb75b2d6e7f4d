using System;
using System.IO;
using Xunit;

namespace GarsaNo.Tests
{
    public class LibraryTests
    {
    }
}
