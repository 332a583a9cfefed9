/*
 * Raises Changed whenever one file may have changed, by combining two FileSystemWatcher instances.
 * One watches the file's own directory, filtered to the file name, and reports writes, creation,
 * deletion and renames of that exact path. The other watches the parent directory for renames, so
 * renaming the containing directory to or from the watched name also counts. Start rebuilds both
 * watchers under a lock, and Stop tears them down, detaching handlers before disposing.
 * Subscribers may be called on the watchers' background threads.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared.Logging;
using Path = System.IO.Path;

namespace Plugins.CustomTitle;

public class CustomTitleFileWatcher
{
	private readonly object lockObject = new object();

	private FileSystemWatcher fileWatcher;

	private FileSystemWatcher directoryWatcher;

	private readonly string filePath;

	private readonly string fileName;

	private readonly string directoryPath;

	private readonly string parentDirectoryPath;

	public event EventHandler Changed;

	public CustomTitleFileWatcher(string path)
	{
		// Starting with an empty handler lets OnChanged invoke Changed without a null check, even
		// when nobody has subscribed.
		this.Changed = delegate
		{
		};
		this.filePath = path;
		this.fileName = Path.GetFileName(path);
		this.directoryPath = Path.GetDirectoryName(path);
		this.parentDirectoryPath = Path.GetDirectoryName(this.directoryPath);
	}

	public void Start()
	{
		lock (this.lockObject)
		{
			// Stopping first lets Start be called again to rebuild the watchers without leaving
			// the earlier ones active.
			Stop();
			try
			{
				this.fileWatcher = new FileSystemWatcher(this.directoryPath, this.fileName);
				this.fileWatcher.Changed += Watcher_FileSystemEventHandler;
				this.fileWatcher.Created += Watcher_FileSystemEventHandler;
				this.fileWatcher.Deleted += Watcher_FileSystemEventHandler;
				this.fileWatcher.Renamed += Watcher_FileSystemEventHandler;
				this.fileWatcher.IncludeSubdirectories = false;
				this.fileWatcher.EnableRaisingEvents = true;
				// This watcher has no filter because it must see renames of the watched directory
				// itself, which the filtered file watcher cannot report.
				this.directoryWatcher = new FileSystemWatcher(this.parentDirectoryPath);
				this.directoryWatcher.Renamed += Watcher_RenamedEventHandler;
				this.directoryWatcher.IncludeSubdirectories = false;
				this.directoryWatcher.EnableRaisingEvents = true;
			}
			catch (Exception exception)
			{
				ApplicationLog.WriteError(exception);
			}
		}
	}

	public void Stop()
	{
		lock (this.lockObject)
		{
			if (this.fileWatcher != null)
			{
				this.fileWatcher.EnableRaisingEvents = false;
				this.fileWatcher.Changed -= Watcher_FileSystemEventHandler;
				this.fileWatcher.Created -= Watcher_FileSystemEventHandler;
				this.fileWatcher.Deleted -= Watcher_FileSystemEventHandler;
				this.fileWatcher.Renamed -= Watcher_FileSystemEventHandler;
				this.fileWatcher.Dispose();
				this.fileWatcher = null;
			}
			if (this.directoryWatcher != null)
			{
				this.directoryWatcher.EnableRaisingEvents = false;
				this.directoryWatcher.Renamed -= Watcher_RenamedEventHandler;
				this.directoryWatcher.Dispose();
				this.directoryWatcher = null;
			}
		}
	}

	private void Watcher_FileSystemEventHandler(object sender, FileSystemEventArgs eventArgs)
	{
		lock (this.lockObject)
		{
			// Only an event for the exact path counts, compared ignoring case; a rename counts from
			// either its old or its new path. A null fileWatcher means Stop has run, so late events
			// are dropped.
			if (this.fileWatcher != null && (string.Compare(eventArgs.FullPath, this.filePath, StringComparison.OrdinalIgnoreCase) == 0 || eventArgs is RenamedEventArgs renamed && string.Compare(renamed.OldFullPath, this.filePath, StringComparison.OrdinalIgnoreCase) == 0))
			{
				OnChanged();
			}
		}
	}

	private void Watcher_RenamedEventHandler(object sender, RenamedEventArgs eventArgs)
	{
		// A rename counts in two cases. In the first, the directory was renamed away from or onto
		// the watched directory path and the file exists under the new name. In the second, the
		// renamed entry's old path was the watched file itself.
		if ((string.Compare(eventArgs.OldFullPath, this.directoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(eventArgs.FullPath, this.fileName))) || (string.Compare(eventArgs.FullPath, this.directoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(eventArgs.FullPath, this.fileName))) || string.Compare(eventArgs.OldFullPath, this.filePath, StringComparison.OrdinalIgnoreCase) == 0)
		{
			OnChanged();
		}
	}

	private void OnChanged()
	{
		this.Changed(this, EventArgs.Empty);
	}
}
