/*
 * Boots the framework once: it registers five network message types with R2API's NetworkingAPI,
 * then installs the hooks of the substitution, surface-walking, mastery, HUD and form subsystems.
 */
using R2API.Networking;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using SurvivorFramework.Movement;
using SurvivorFramework.Net;
using SurvivorFramework.Defense;
using SurvivorFramework.UI;

namespace SurvivorFramework;

public static class Framework
{
    public const string Version = "0.1.0";

    private static bool initialized;
    
    public static void Init()
    {
        // Any call after the first returns here, so message types are registered and hooks
        // installed at most once per process.
        if (initialized) return;
        initialized = true;

        NetworkingAPI.RegisterMessageType<SurfaceStateMessage>();

        NetworkingAPI.RegisterMessageType<KillCreditMessage>();

        NetworkingAPI.RegisterMessageType<SubstitutionMessage>();
        NetworkingAPI.RegisterMessageType<AnimSyncMessage>();
        NetworkingAPI.RegisterMessageType<FormRequestMessage>();

        SubstitutionController.InstallHooks();
        SurfaceWalker.InstallHooks();
        MasteryTracker.InstallHooks();
        ResourceHud.InstallHooks();
        FormController.InstallHooks();
    }
}
