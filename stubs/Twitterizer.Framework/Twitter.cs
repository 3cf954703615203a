// Plain stand-in for the Twitterizer client of the (since withdrawn) Twitter v1 API that 347's
// TwitterChannel calls: no Twitter service can be reached, so credentials never verify, direct
// messages are never sent and none are received.
using System;
using System.Collections.Generic;

namespace Twitterizer.Framework
{
    public enum TwitterParameterNames { SinceDate }

    public class TwitterParameters : Dictionary<TwitterParameterNames, object> { }

    public class TwitterUser
    {
        public string ScreenName { get; set; }
    }

    public class TwitterStatus
    {
        public string Text { get; set; }
        public DateTime Created { get; set; }
        public TwitterUser TwitterUser { get; set; }
    }

    public class TwitterStatusCollection : List<TwitterStatus> { }

    public class TwitterDirectMessageMethods
    {
        public TwitterDirectMessageMethods(string userName, string password) { }

        public TwitterStatusCollection DirectMessages(TwitterParameters parameters) => new TwitterStatusCollection();

        public TwitterStatus New(string userName, string text)
            => throw new InvalidOperationException("The Twitter service is not available.");
    }

    public class Twitter
    {
        public Twitter(string userName, string password) { DirectMessages = new TwitterDirectMessageMethods(userName, password); }

        public TwitterDirectMessageMethods DirectMessages { get; }

        public static bool VerifyCredentials(string userName, string password) => false;
    }
}
