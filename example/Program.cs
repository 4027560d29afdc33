// Loads Game Rules on a game folder as BepInEx would, runs three seconds of engine frames so every
// polled check runs, then makes each game call that a rule hooks and prints what the game got back.
// Usage: dotnet run --project example [-- <game folder>] [--toolkit]
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameRules.Example;

// The first argument not starting with "--" is the folder, with "game" as the default. For
// example, the arguments "mydir --toolkit" give the folder mydir with the toolkit listed.
var folder = args.FirstOrDefault(arg => !arg.StartsWith("--")) ?? "game";
GameHost.LayOut(folder, args.Contains("--toolkit"));
// The campaign is set up before Load, so the plug-in finds the singletons filled when it loads.
var campaign = GameHost.SetUpCampaign();
GameHost.Load();
GameHost.RunFrames(TimeSpan.FromSeconds(3));

Console.WriteLine();
Console.WriteLine("== what the game gets back");
// Each pair is an event id and a label. A null result prints as turned away.
foreach (var (eventId, what) in new[] { (20225, "door-smasher"), (20210, "debt collector"), (40600, "plague start"), (40602, "plague worsening"), (10010, "storm leak"), (61210, "garage opening"), (10001, "ordinary") })
{
    Console.WriteLine($"event {eventId} ({what}): {(GameHost.CreateEvent(eventId) is null ? "turned away" : "created")}");
}

campaign.Phone.DeliverSMS(20222, 0);
// Delivered keeps every id ever passed in. Since this is the only DeliverSMS call, any entry means
// this text got through.
Console.WriteLine($"debt collector's warning text 20222: {(campaign.Phone.Delivered.Count > 0 ? "delivered" : "held back")}");
// Zones 1 to 5 are the only ids SetUpCampaign put in Areas; any other id throws
// KeyNotFoundException.
for (var zone = 1; zone <= 5; zone++)
{
    Console.WriteLine($"zone {zone}: device heat {EnvAreaHelper.SumDeviceHeat(zone)}, temperature {EnvAreaHelper.GetAreaTemperature(zone)}, "
        + $"AC powered {EnvAreaHelper.IsAreaAcPowered(zone)}, food decay {EnvAreaHelper.GetFoodDecayScale(zone)}");
}

campaign.Mold.SpreadOneRound();
Console.WriteLine($"mold rounds spread: {campaign.Mold.Rounds}");
Console.WriteLine($"cold value: {campaign.Weather.GetColdValue()}, cold resist ratio: {campaign.Buffs.GetTalentEffectRatio("Buff/AE_PersonalColdResist")}");
Console.WriteLine($"stray zombie leader curve: {StrayZombieSettings.GetString("StrayZombieLeaderChanceCurve")}");
campaign.StrayZombies.SpawnKillLoot();
Console.WriteLine($"drops from one stray zombie kill: {campaign.StrayZombies.Drops}");
Console.WriteLine($"neighbour died: {campaign.Neighbour.CheckSurvivalTick()}, companion died: {campaign.Companion.CheckSurvivalTick()}");
// The stub records the multiplier it receives, so Rolls shows the value actually passed.
campaign.Strangers.StepMishap(1f);
Console.WriteLine($"stranger mishap rolls: {string.Join(", ", campaign.Strangers.Rolls)}");
campaign.Appetite.AddHistory(7);
// The stub's CleanExpiredRecords sets HasAppetiteLoss from the poor-appetite list, which
// SetUpCampaign seeded with 7.
campaign.Appetite.CleanExpiredRecords();
Console.WriteLine($"meals counted: {campaign.Appetite._History_k__BackingField.Count}, Appetite Loss: {campaign.Appetite.HasAppetiteLoss}");
Console.WriteLine($"restart cap: {GameKey._GlobalSetting_RebirthMaxChances}, raw food sickness: {GameKey._GlobalSetting_RawFoodDebuffRate}");
