namespace CWSkate
{
    // Board flips. Sent as a byte; receivers accept values up to HalfCab.
    public enum Flip { None = 0, Kickflip, Heelflip, ShoveIt, TreFlip, Impossible, HalfCab }

    // Grabs. Sent as a byte; receivers accept values up to Method.
    public enum Grab { None = 0, Indy, Melon, Nosegrab, Tailgrab, Crail, Stalefish, Superman, Airwalk, Method }

    // Skate moments for video content. The lower-case name is the section of the comment files,
    // and the number travels over the network (actor * 64 + kind), so the order is fixed.
    public enum SkateAct
    {
        Cruise, Ollie, Flip, Grab, Spin, Grind, Manual, BigAir, Combo, Bail,
        MonsterBonk, SmackPlayer, SmackMonster, GodSmack, Wallride, Wallplant, DropIn, BoardThrow, BoardDance, Escape,
        HippieJump, BoardSnap, WornBoard, MonsterGrind, Skitch, Humbled, Train, RocketRide, Insured, Kaboom
    }

    // Kinds of board parts sold in the shop
    public enum PartKind { Wheels, Deck, Rocket, Fuel }

    // Text languages; the names are the comment file suffixes
    public enum Lng { Ru, En, Fr, Zh }

    // The LANGUAGE setting: Auto follows the game
    public enum MenuLanguage { Auto, Russian, English, French, Chinese }

    public enum SteeringMode { Keyboard, Mouse }

    // Legendary is no longer offered; the config migration turns it into Normal
    public enum SkateDifficulty { Easy, Normal, Hard, Legendary }
}
