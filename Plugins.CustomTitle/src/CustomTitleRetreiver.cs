/*
 * Turns window titles into document group and name pairs using regex rules read from a local and a
 * common rules file, keyed by process name. GetDocument lazily builds the rule list on its first
 * call and returns a cached result for the application when the recent file cache has one.
 * Otherwise it tries each matching rule in order. The first rule that yields a non-empty group
 * produces the returned DocumentInfo, optionally naming it after a jump-list recent file. A
 * watcher on the local file clears the rule list when that file changes, so both files are reread
 * on the next request.
 */
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// Document retriever whose mutable state is the lazily loaded rules, the paths, the watcher
    /// and the cache; every access to them goes through the _sync lock.
    /// </summary>
    [DocumentRetreiver(DocumentCacheOption = default(DocumentCacheOption), CallOrder = 11)]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        private readonly string _commonRulesDir;
        private readonly string _localRulesDir;
        private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
        private readonly RecentFileCache _recentFileCache;

        private CustomTitleFileWatcher _watcher;
        private string _localRulesFilePath;
        private string _commonRulesFilePath;
        /// <summary>
        /// Null means the rules must be reread; it is reset by OnFileWatcherChanged.
        /// </summary>
        private TitleRule[] _rules;

        public CustomTitleRetreiver(
            string commonRulesDir,
            string localRulesDir,
            JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            _commonRulesDir = commonRulesDir;
            _localRulesDir = localRulesDir;
            _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            _recentFileCache = new RecentFileCache();
        }

        private string LocalRulesFilePath
        {
            get
            {
                // The path is assigned before StartWatching runs, so the getter call inside
                // StartWatching returns the stored path instead of starting another watcher.
                if (_localRulesFilePath is null)
                {
                    _localRulesFilePath = GetLocalRulesFilePath();
                    StartWatching();
                }

                return _localRulesFilePath;
            }
        }

        private string CommonRulesFilePath => _commonRulesFilePath ??= GetCommonRulesFilePath();

        /// <summary>
        /// Local rules come first, so they are tried before common rules; each TitleRule is a fresh
        /// instance without an Equals override, so Union keeps them all.
        /// </summary>
        private TitleRule[] Rules => _rules ??= ReadRules(LocalRulesFilePath)
            .Union(ReadRules(CommonRulesFilePath))
            .ToArray();

        private readonly object _sync = new();

        public string GetCommonRulesFilePath() => Path.Combine(_commonRulesDir, Constants.CommonRulesFileName);
        public string GetLocalRulesFilePath() => Path.Combine(_localRulesDir, Constants.LocalRulesFileName);

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            lock (_sync)
            {
                // Reading Rules here builds the list on the first call or after a file change;
                // ToArray never yields null, so the body always runs.
                if (Rules != null)
                {
                    var configured = _recentFileCache.GetOrClearFromCache(application);
                    if (configured != null)
                        return configured;

                    // Process names compare case-insensitively, and rules run in file order until
                    // one returns.
                    foreach (var rule in Rules.Where(x => string.Equals(application.ProcessName, x.ProcessName, StringComparison.OrdinalIgnoreCase)))
                    {
                        string documentGroup = "";
                        string documentName = "";

                        // With a replacement, the group is the whole title after substitution, and
                        // the rule is skipped if the pattern never matched; for the title "a.txt -
                        // Editor", the pattern "^(.*) - Editor$" and "$1", the group becomes
                        // "a.txt".
                        if (rule.GroupReplacement != null)
                        {
                            if (!TryGetGroupName(application.WindowTitle, rule.GroupPattern, rule.GroupReplacement, out documentGroup))
                                continue;
                        }
                        else
                        {
                            // Without a replacement, the group is the first non-empty, trimmed
                            // capture group; if there is no match or no capture, it stays empty
                            // and the check further down moves on to the next rule.
                            var match = Regex.Match(application.WindowTitle, rule.GroupPattern);
                            if (match.Success && match.Groups.Count >= 2)
                                for (var i = 1; i < match.Groups.Count; i++)
                                {
                                    documentGroup = match.Groups[i].ToString().Trim();
                                    if (!string.IsNullOrEmpty(documentGroup))
                                        break;
                                }
                        }

                        // A missing name pattern reuses the group as the name; a name pattern that
                        // does not match leaves the name empty, but the document is still returned
                        // if the group is non-empty.
                        if (rule.NamePattern != null)
                        {
                            if (rule.NameReplacement != null)
                            {
                                if (!TryGetGroupName(application.WindowTitle, rule.NamePattern, rule.NameReplacement, out documentName))
                                    continue;
                            }
                            else
                            {
                                var match = Regex.Match(application.WindowTitle, rule.NamePattern);
                                if (match.Success && match.Groups.Count >= 2)
                                    for (var i = 1; i < match.Groups.Count; i++)
                                    {
                                        documentName = match.Groups[i].ToString().Trim();
                                        if (!string.IsNullOrEmpty(documentName))
                                            break;
                                    }
                            }
                        }
                        else
                        {
                            documentName = documentGroup;
                        }

                        if (!string.IsNullOrEmpty(documentGroup))
                        {
                            DocumentInfo document;

                            if (_jumpListRecentFileRetriever.IsEnabled)
                            {
                                // A recent file path from the jump list replaces the regex name
                                // when one is found.
                                var (recentFilePath, useCache) = _jumpListRecentFileRetriever.GetRecentFilePathDocument(documentGroup, application.ProcessId.Value);
                                document = new DocumentInfo
                                {
                                    DocumentGroupName = documentGroup,
                                    DocumentName = recentFilePath ?? documentName,
                                    DocumentType = Constants.DocumentTypeWindow
                                };
                                if (useCache)
                                {
                                    // Without a recent file path, cache only once the jump list retries are exhausted.
                                    if (recentFilePath is not null || _recentFileCache.CheckJumpListFileRetryExceeded(true))
                                        _recentFileCache.Cache(application, document);
                                }
                            }
                            else
                            {
                                // Without jump-list lookup, every result is cached for the
                                // application.
                                document = new DocumentInfo { DocumentGroupName = documentGroup, DocumentName = documentName, DocumentType = Constants.DocumentTypeWindow };
                                _recentFileCache.Cache(application, document);
                            }

                            return document;
                        }
                    }
                }
            }

            // Reached when no rule for the process yields a non-empty group.
            return null;
        }

        private bool TryGetGroupName(string windowTitle, string pattern, string replacePattern, out string documentName)
        {
            var replaceCount = 0;
            // The evaluator runs once per match, so the counter tells a real match apart from an
            // unchanged title; m.Result expands references such as $1 in the replacement.
            documentName = Regex.Replace(windowTitle, pattern, m =>
            {
                replaceCount++;
                return m.Result(replacePattern);
            });
            return replaceCount != 0;
        }

        public void Dispose()
        {
            // Taken under the lock so a concurrent GetDocument cannot use a watcher that is being
            // stopped; because the local path stays set, the watcher is not restarted afterwards.
            lock (_sync)
            {
                StopWatching();
            }
        }

        private void StartWatching()
        {
            try
            {
                // Only the local rules file is watched, so changes to the common file are picked
                // up only after the local file changes.
                StopWatching();
                _watcher = new CustomTitleFileWatcher(LocalRulesFilePath);
                _watcher.Changed += OnFileWatcherChanged;
                _watcher.Start();
            }
            catch (Exception ex)
            {
                // On failure the error is logged and rules still load, but they are not reloaded
                // automatically.
                ApplicationLog.WriteError(ex);
            }
        }

        private void StopWatching()
        {
            if (_watcher != null)
            {
                _watcher.Stop();
                _watcher.Changed -= OnFileWatcherChanged;
                _watcher = null;
            }
        }

        private void OnFileWatcherChanged(object sender, EventArgs e)
        {
            // Forget custom title strings => Read local rules and common rules from files at first request next time.
            lock (_sync)
            {
                // The lock keeps the reset from racing with a GetDocument that is reading or
                // building the rules.
                _rules = null;
            }
        }

        /// <summary>
        /// Field order in a rules line is: process; group pattern; name pattern; name replacement;
        /// group replacement.
        /// </summary>
        private class TitleRule
        {
            public string ProcessName { get; set; }
            public string GroupPattern { get; set; }
            public string NamePattern { get; set; }
            public string GroupReplacement { get; set; }
            public string NameReplacement { get; set; }
        }

        private static TitleRule[] ReadRules(string localRulesFilePath)
        {
            try
            {
                // Read entire file in one read, then parse from the content in memory.
                string content = "";
                // A missing file leaves the content empty and yields no rules.
                IOHelper.PerformIOActionWithRetry(() =>
                {
                    if (File.Exists(localRulesFilePath))
                        content = File.ReadAllText(localRulesFilePath, System.Text.Encoding.UTF8);
                });
                // Lines that start with the comment marker are dropped, as are lines without a ';'
                // after the first character, so x[1] always exists; "notepad; ^(.*) - Notepad$"
                // gives the process "notepad", that group pattern, and null for the other three
                // fields.
                return content
                    .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => !x.StartsWith(Constants.CommentStart) && x.IndexOfAny(new[] { ';' }) > 0)
                    .Select(x => x.Split(';', StringSplitOptions.None))
                    .Select(x => new TitleRule
                    {
                        ProcessName = x[0].Trim(),
                        GroupPattern = x[1].Trim(),
                        NamePattern = GetTrimmedField(x, 2),
                        GroupReplacement = GetTrimmedField(x, 4),
                        NameReplacement = GetTrimmedField(x, 3),
                    })
                    .ToArray();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                // The empty result is stored in _rules, so rules stay empty until the local file
                // changes again.
                return Array.Empty<TitleRule>();
            }
        }

        /// <summary>
        /// Gives null for a missing, empty or whitespace-only field, which is what GetDocument
        /// checks when choosing a branch.
        /// </summary>
        internal static string GetTrimmedField(string[] fields, int index)
        {
            // Pattern values must be non-empty and trimmed.
            if (fields.Length > index && fields[index] is { } value && value.Trim() is { } trimmed && !string.IsNullOrEmpty(trimmed))
                return trimmed;

            // Return null if not specified.
            return null;
        }
    }
}
