/*
 * On construction, this moves a rules file from a RemoteTimelines folder under the data directory
 * to the path the title retriever reports. It then writes the default rules there if no file
 * exists, and links a debug flag in the global settings to the jump list retriever. The settings
 * handler runs once on the current snapshot and again on each change, through a subscription that
 * Dispose removes along with the title retriever. File errors are logged, not thrown, so
 * construction continues past them.
 */
using System;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using System.IO;

namespace Plugins.CustomTitle;

[Plugin]
public class CustomTitlePlugin : IDisposable
{
    private readonly CustomTitleRetreiver customTitleRetreiver;
    private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
    private readonly IDisposable removeAppSettingsChangedDisposable;


    public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
    {
        this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;

        void ApplyAppSettings(IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            var enableDebug = appSettingsSnapshot.Get<bool?>("pluginscripteasy.enableDebug");

            // A missing setting comes back as null, and GetValueOrDefault turns that into false,
            // so the jump list retriever starts disabled.
            jumpListRecentFileRetriever.SetIsEnabled(enableDebug!.GetValueOrDefault());
        }

        static void EnsureDirectoryExists(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            // GetDirectoryName gives null for a root path, and then nothing is created.
            if (directory != null && Directory.Exists(directory) == false)
            {
                Directory.CreateDirectory(directory);
            }
        }

        void MoveDebugVersionRules(string debugVersionRulesPath, string releaseVersionRulesPath)
        {
            try
            {
                // With no debug file there is nothing to move. A debug file with its own rules is
                // kept in place only when the release file also has its own rules.
                if (!File.Exists(debugVersionRulesPath))
                {
                    return;
                }

                // if debug exists and file has default content, remove it
                if (File.ReadAllText(debugVersionRulesPath) == Resource.DefaultRules)
                {
                    File.Delete(debugVersionRulesPath);
                    return;
                }

                if (File.Exists(releaseVersionRulesPath))
                {
                    // a release file with own content is kept as it is
                    if (File.ReadAllText(releaseVersionRulesPath) != Resource.DefaultRules)
                    {
                        return;
                    }

                    // File.Move fails when the target already exists, so a release file holding
                    // only the default rules is deleted before the debug file replaces it.
                    File.Delete(releaseVersionRulesPath);
                }
                else
                {
                    EnsureDirectoryExists(releaseVersionRulesPath);
                }

                File.Move(debugVersionRulesPath, releaseVersionRulesPath);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        void WriteDefaultRuleTemplate(string rulesPath)
        {
            try
            {
                if (!File.Exists(rulesPath))
                {
                    EnsureDirectoryExists(rulesPath);

                    File.WriteAllText(rulesPath, Resource.DefaultRules);

                    ApplicationLog.WriteInfo("Uses default RULE file {0}", rulesPath);
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        var remoteTimelinesDir = Path.Combine(appSettings.GetSnapshot().DataDir(), "RemoteTimelines");
        // The move runs before the template is written, so the default rules are written only when
        // no moved file reached the local path.
        MoveDebugVersionRules(Path.Combine(remoteTimelinesDir, "CustomRules.txt"), customTitleRetreiver.GetLocalRulesFilePath());
        WriteDefaultRuleTemplate(customTitleRetreiver.GetLocalRulesFilePath());

        ApplyAppSettings(appSettings.GetSnapshot());
        removeAppSettingsChangedDisposable = appSettings.SafeSubscribe(ApplyAppSettings);

        this.customTitleRetreiver = customTitleRetreiver;
    }

    public void Dispose()
    {
        removeAppSettingsChangedDisposable.Dispose();
        customTitleRetreiver.Dispose();
    }
}
