namespace MapGenerator
{
    /// <summary>
    /// The values index the manager's gamemodes and the menu's mode buttons, so their order follows
    /// this one.
    /// </summary>
    public enum GamemodeEnum
    {
        Sandbox = 0,
        SupplyRaid = 1,
        TakeAndHold = 2,
        Survival = 3,
    }
}
