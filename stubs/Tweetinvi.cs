// Stand-in for the Tweetinvi interfaces that TorroVel reads; a caller hands its posts in.
using System;

namespace Tweetinvi.Core.Interfaces
{
    public interface ITweet
    {
        DateTime CreatedAt { get; }
        Models.IUser CreatedBy { get; }
        string Text { get; }
    }
}

namespace Tweetinvi.Core.Interfaces.Models
{
    public interface IUser
    {
        string Name { get; }
        string ScreenName { get; }
    }
}
