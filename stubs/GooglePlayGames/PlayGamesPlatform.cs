// Stand-in for Google Play Games' PlayGamesPlatform: there is no Play Games service, so Activate
// only logs; sign-in through Social.localUser answers false.
using System;

namespace GooglePlayGames {
    public class PlayGamesPlatform {
        public static void Activate() {
            Console.WriteLine("[GooglePlayGames] activated");
        }
    }
}
