/*
 * Buffers log entries as files in the local application data folder and ships them one at a time.
 * AddLogEntry writes each entry as a file whose last line is the numeric level;
 * ProcessLogFilesAsync reads every matching file, sends it through Log.WriteFromFileCacheAsync and
 * deletes it once the send succeeds. All state is static, so every FileCache instance shares one
 * rate counter, one set of in-flight files and one semaphore that allows a single processing run
 * at a time.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

namespace Flex.Apps.Logging
{
    public class FileCache
    {
        #region Private Properties
        private const string _fileExtension = ".norteclog";
        /// <summary>
        /// Paths of files still being written; the processor skips them so it never reads a
        /// half-written entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _incomingLogs = new ConcurrentDictionary<string, string>();
        private static DateTime _lastLogProcessTime = DateTime.UtcNow;
        /// <summary>
        /// Counts successful sends in the window that starts at _lastLogProcessTime; it carries
        /// over between processing runs.
        /// </summary>
        private static int _logsShippedThisMinute = 0;
        private static readonly int _maxLogsPerMinute = 10;
        private static readonly int _maxLogFiles = 100;
        private static readonly SemaphoreSlim _processLogSemaphore = new SemaphoreSlim(1, 1);
        #endregion

        #region Public Methods
        public void AddLogEntry(string message, Log.Level level)
        {
            // At 100 or more cache files the new entry is dropped and a processing run is started
            // without waiting for it.
            if (Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "*" + _fileExtension).Length >= _maxLogFiles)
            {
                // If it's getting filled up for some reason, make an effort of emptying it.
                ProcessLogFilesAsync();
                return;
            }
            var randomFileName = Path.GetRandomFileName();
            var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), randomFileName + _fileExtension);
            _incomingLogs.TryAdd(filePath, filePath);
            File.WriteAllLines(filePath, new[] { message, ((int)level).ToString() });
            _incomingLogs.TryRemove(filePath, out _);
        }

        public async Task ProcessLogFilesAsync()
        {
            // If another run holds the semaphore for more than five seconds, this call returns
            // without processing anything.
            if (!await _processLogSemaphore.WaitAsync(TimeSpan.FromSeconds(5)))
            {
                return;
            }

            try
            {
                var fileEntries = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "*" + _fileExtension);
                foreach (var file in fileEntries)
                {
                    // Check if we have reached the maximum log limit for the current minute
                    if (_logsShippedThisMinute >= _maxLogsPerMinute)
                    {
                        // Wait for the remainder of the minute
                        if (DateTime.UtcNow < _lastLogProcessTime.AddMinutes(1))
                        {
                            // Example: ten sends are done and the window began 40 seconds ago, so
                            // this waits about 20 seconds before the counter resets.
                            await Task.Delay(_lastLogProcessTime.AddMinutes(1) - DateTime.UtcNow);
                        }
                        // Reset the counter and update the last log process time
                        _logsShippedThisMinute = 0;
                        _lastLogProcessTime = DateTime.UtcNow;
                    }

                    if (!_incomingLogs.ContainsKey(file))
                    {
                        try
                        {
                            var lines = await File.ReadAllLinesAsync(file).ConfigureAwait(false);
                            // All lines but the last form the message, so a message with line
                            // breaks survives the round trip joined by Environment.NewLine; an
                            // empty file makes the count -1 and throws into the corrupt-file
                            // handler.
                            var message = string.Join(Environment.NewLine, lines, 0, lines.Length - 1);
                            // A failed send leaves the file for a later run and does not count
                            // against the per-minute limit.
                            if (await Log.WriteFromFileCacheAsync((Log.Level)int.Parse(lines[lines.Length - 1]), message ?? "").ConfigureAwait(false))
                            {
                                File.Delete(file);
                                _logsShippedThisMinute++;
                            }
                        }
                        catch (FileNotFoundException)
                        {
                            // Can't find the logfile, where did it go?
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // Can't delete the file, because we don't have access to it.
                        }
                        catch (Exception ex)
                        {
                            //File seems corrupt, so we delete it.
                            Log.WriteFromFileCacheAsync(Log.Level.Error, $"Corrupt log file {file} deleted: {ex}").ConfigureAwait(false);
                            // Parsing failures, such as a last line that is not an integer, reach
                            // here; the reports above and below use the file-cache path, so they
                            // post directly and add no new cache files.
                            try
                            {
                                File.Delete(file);
                            }
                            catch (Exception exDelete)
                            {
                                Log.WriteFromFileCacheAsync(Log.Level.Error, $"Failed to delete corrupt log file {file}: {exDelete}").ConfigureAwait(false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Report that we could not read or delete the log files.
                Log.WriteFromFileCacheAsync(Log.Level.Error, $"Error during logging: {ex}").ConfigureAwait(false);
            }
            finally
            {
                // Released in finally so an exception thrown mid-run does not block later runs for
                // good.
                _processLogSemaphore.Release();
            }
        }

        /// <summary>
        /// Writes _maxLogsPerMinute + 50 entries, 60 with the current limit, then reports whether
        /// processing finishes within two minutes; on timeout the processing task keeps running.
        /// </summary>
        public async Task TestMaxLogsPerMinuteAsync()
        {
            FileCache fileCache = new FileCache();
            for (int i = 0; i < _maxLogsPerMinute + 50; i++)
            {
                fileCache.AddLogEntry($"Test log entry number {i}", Log.Level.Information);
            }

            // Start processing log files
            var processTask = fileCache.ProcessLogFilesAsync();

            // Wait for processTask to complete within a certain timeframe
            if (await Task.WhenAny(processTask, Task.Delay(TimeSpan.FromMinutes(2))) == processTask)
            {
                // processTask completed within 2 minutes
                Console.WriteLine("All logs processed within 2 minutes");
            }
            else
            {
                // processTask did not complete within 2 minutes
                Console.WriteLine("Not all logs were processed within 2 minutes");
            }
        }
        #endregion
    }
}
