/*
 * Builds plain-text diagnostic reports about the running process, the host machine, an assembly's
 * references, connected Redis servers and counters stored under Redis key patterns. Each property
 * builds its text again on every read, and only the Assembly fixed at construction is kept between
 * calls. Byte sizes go through memFormat and durations through ToDateString, so every report uses
 * the same format. The assembly, Redis-info and server-stats properties catch exceptions and
 * return whatever text or count they had built so far. IISStats and the pareto properties let
 * exceptions propagate.
 */
using Microsoft.VisualBasic.Devices;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using logger;

namespace CyraVo {

    /// <summary>
    /// Classe informazioni su hardware e software installato
    /// </summary>
    public class HwSwInfo {

        /// <summary>
        /// Variabile assembly
        /// </summary>
        protected System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

        /// <summary>
        /// default constructor
        /// </summary>
        public HwSwInfo() {
            // GetExecutingAssembly returns the assembly that contains this class, so a default
            // instance reports on this library rather than on the calling application.
            assembly = Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// custom constructor
        /// </summary>
        /// <param name="targetAssembly"></param>
        public HwSwInfo(Assembly targetAssembly) {
            // If targetAssembly is null, the assembly properties hit an exception that their catch
            // blocks absorb, so they return an empty string or zero.
            assembly = targetAssembly;
        }

        /// <summary>
        /// Info su IIS (uptime processo)
        /// </summary>
        /// <returns>uptime server</returns>
        public string IISStats {
            get {
                StringBuilder bldSys = new StringBuilder();
                using (Process prog = Process.GetCurrentProcess()) {
                    // Both operands are local times, so the difference is the time since this
                    // process started, not since the machine booted.
                    TimeSpan processUpTime = DateTime.Now - prog.StartTime;

                    bldSys.AppendLine($"UPTIME: {ToDateString(processUpTime)}");
                    bldSys.AppendLine($"Priority: {prog.PriorityClass}");
                    // Get the Memory Stats for the Current Process
                    bldSys.AppendLine($"Physical Memory Used: {memFormat(prog.WorkingSet64)}");
                    // WorkingSet64 is the resident physical memory, while VirtualMemorySize64 is
                    // the reserved virtual address space, which is usually much larger.
                    bldSys.AppendLine($"Virtual Memory Used: {memFormat(prog.VirtualMemorySize64)}");
                }
                return bldSys.ToString();
            }
        }

        /// <summary>
        /// Elenco versione librerie importate
        /// </summary>
        public string librariesVers {
            get {
                string retval = "";
                AssemblyName[] libList;
                try {
                    // Only the references recorded in this assembly's metadata are returned, not
                    // assemblies loaded indirectly at run time.
                    libList = assembly.GetReferencedAssemblies();
                    foreach (AssemblyName entry in libList.OrderBy(n => n.Name)) {
                        // One FullName per line (name, version, culture, public key token), sorted
                        // by simple name; a failure leaves the text built up to that point.
                        retval += entry.FullName + Environment.NewLine;
                    }
                } catch {
                }
                return retval;
            }
        }

        /// <summary>
        /// Versione assembly principale
        /// </summary>
        public string mainAssembly {
            get {
                string retval = "";
                try {
                    retval = assembly.FullName;
                } catch {
                }
                return retval;
            }
        }

        /// <summary>
        /// Conteggio librerie
        /// </summary>
        /// <returns>num librerie</returns>
        public int numLibraries {
            get {
                int libNum = 0;
                AssemblyName[] libList;
                try {
                    // Counts the same reference list that librariesVers prints, so the two agree;
                    // the count stays 0 if the call throws.
                    libList = assembly.GetReferencedAssemblies();
                    foreach (AssemblyName entry in libList.OrderBy(n => n.Name)) {
                        libNum++;
                    }
                } catch {
                }
                return libNum;
            }
        }

        public string paretoBrowserSize {
            get {
                // The three pareto properties differ only in the pattern segment (wh, scr, wpr).
                // Each pattern is passed through memLayer.ML.redHash before getBrowserData lists
                // the matching keys.
                string redPattern = memLayer.ML.redHash("COUNT:wh:*");
                return getBrowserData(redPattern);
            }
        }

        public string paretoScreenSize {
            get {
                string redPattern = memLayer.ML.redHash("COUNT:scr:*");
                return getBrowserData(redPattern);
            }
        }

        public string paretoWinPixRat {
            get {
                string redPattern = memLayer.ML.redHash("COUNT:wpr:*");
                return getBrowserData(redPattern);
            }
        }

        /// <summary>
        /// Info sui redis servers connessi (client) al momento
        /// </summary>
        public string redisServersData {
            get {
                StringBuilder retVal = new StringBuilder();
                try {
                    IServer[] servers = memLayer.ML.redServInfo();
                    foreach (IServer oneServer in servers) {
                        // Header line per server: endpoint, Redis version and server type.
                        retVal.AppendLine($"Server: {oneServer} | {oneServer.Version} | {oneServer.ServerType}");
                        // Info() returns the server's INFO output grouped by section name, and
                        // each section is printed as key:value lines between separators.
                        IGrouping<string, KeyValuePair<string, string>>[] infoSections = oneServer.Info();
                        foreach (IGrouping<string, KeyValuePair<string, string>> section in infoSections) {
                            retVal.AppendLine("----------------------------------------------");
                            retVal.AppendLine($"Capitolo: {section.Key}");
                            retVal.AppendLine("----------------------------------------------");
                            foreach (KeyValuePair<string, string> entry in section) {
                                retVal.AppendLine($"{entry.Key}:{entry.Value}");
                            }
                            retVal.AppendLine();
                        }
                    }
                } catch (Exception exc) {
                    // A failing server stops the loop, and the servers already written are still
                    // returned.
                    lg.scriviLog($"Errore in redisServersData{Environment.NewLine}{exc}", tipoLog.EXCEPTION);
                }
                return retVal.ToString();
            }
        }

        /// <summary>
        /// Runtime image
        /// </summary>
        public string runtimeImg {
            get {
                string retval = "";
                try {
                    // ImageRuntimeVersion is the CLR version string stored in the assembly
                    // metadata, for example "v4.0.30319".
                    retval = assembly.ImageRuntimeVersion;
                } catch {
                }
                return retval;
            }
        }

        /// <summary>
        /// Statistiche del server
        /// </summary>
        public string ServerStats {
            get {
                StringBuilder bldSys = new StringBuilder();
                try {
                    // Calculate System Uptime
                    TimeSpan upTime;
                    using (PerformanceCounter systemUpTime = new PerformanceCounter("System", "System Up Time")) {
                        // The first NextValue on this counter typically returns 0. That first read
                        // primes it, and the second read gives the uptime in seconds.
                        systemUpTime.NextValue();
                        upTime = TimeSpan.FromSeconds(systemUpTime.NextValue());
                    }
                    // ComputerInfo reports memory as ulong byte counts, which widen implicitly to
                    // the double that memFormat takes.
                    ComputerInfo ci = new ComputerInfo();

                    bldSys.AppendLine($"NAME: {Environment.MachineName}");
                    bldSys.AppendLine(Environment.OSVersion.VersionString);
                    bldSys.AppendLine($"OS 64bit: {Environment.Is64BitOperatingSystem} | PROC 64bit: {Environment.Is64BitProcess}");
                    bldSys.AppendLine($"SYS UPTIME: {ToDateString(upTime)}");
                    bldSys.AppendLine($"CPU: {Environment.ProcessorCount}");
                    bldSys.AppendLine($"RAM: {memFormat(ci.TotalPhysicalMemory)}");
                    bldSys.AppendLine($"Virtual Memory: {memFormat(ci.TotalVirtualMemory)}");
                    bldSys.AppendLine($"Available RAM: {memFormat(ci.AvailablePhysicalMemory)}");
                    bldSys.AppendLine($"Available Virtual Memory: {memFormat(ci.AvailableVirtualMemory)}");
                    bldSys.AppendLine($"DIR: {Environment.CurrentDirectory}");
                    bldSys.AppendLine($"USER: {Environment.UserDomainName} | USER: {Environment.UserName}");
                } catch (Exception exc) {
                    // The lines appended before the failure, for example before a denied counter
                    // read, are still returned.
                    lg.scriviLog($"Errore in ServerStats{Environment.NewLine}{exc}", tipoLog.EXCEPTION);
                }
                return bldSys.ToString();
            }
        }

        private static string getBrowserData(string redPattern) {
            StringBuilder retval = new StringBuilder();
            int count = memLayer.ML.redCountKey(redPattern);
            var keys = memLayer.ML.redGetKeys(redPattern);
            // The count comes from its own redCountKey call, separate from the key listing below.
            retval.AppendLine($"Trovate {count} combinazioni");
            string myKey = ""; string valKey = "";
            foreach (RedisKey key in keys) {
                // The shown name is the key with a prefix removed: the pattern with ":*" replaced
                // by ":" and passed through redHash. A pattern ending "wh:*" gives a prefix ending
                // "wh:", so only the part after it is printed.
                myKey = key.ToString().Replace(memLayer.ML.redHash(redPattern.Replace(":*", ":")), "");
                // The value is read with the full, unstripped key.
                valKey = memLayer.ML.getRSV((string)key);
                retval.AppendLine($"{myKey}: {valKey}");
            }
            return retval.ToString();
        }

        /// <summary>
        /// Factory informazioni su HW/SW
        /// </summary>
        /// <returns>oggetto DataObject</returns>
        public static HwSwInfo man(Assembly targetAssembly) {
            // Same as calling the custom constructor; it lets callers chain a property read in one
            // expression.
            return new HwSwInfo(targetAssembly);
        }

        /// <summary>
        /// funzione dimensione file in B/KB/MB/GB/TB
        /// </summary>
        /// <param name="rawSize">dimensione grezza in B</param>
        /// <returns>dimensione in B/KB/MB/GB/TB</returns>
        public string memFormat(double rawSize) {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            int unit = 0;
            // Divides by 1024 until the value is below 1024 or TB is reached. For example, 1536
            // gives "1.5 KB" and 5368709120 gives "5 GB", while 2048 TB stays "2048 TB". Negative
            // values stay in B.
            while (rawSize >= 1024 && unit < units.Length - 1) {
                unit++;
                rawSize /= 1024;
            }
            // "0.##" rounds to at most two decimals and drops trailing zeros, using the current
            // culture's decimal separator.
            return $"{rawSize:0.##} {units[unit]}";
        }

        /// <summary>
        /// Da int/timespan a gg, hh:nn:ss
        /// </summary>
        /// <param name="time">int o timespan</param>
        /// <returns>gg, hh:nn:ss</returns>
        public string ToDateString(TimeSpan time) {
            // 1 day, 2 h, 3 min and 4 s give "1gg, 02:03:04 (h:m:s)". Hours, minutes and seconds
            // are each padded to two digits.
            return $"{time.Days}gg, {time.Hours:00}:{time.Minutes:00}:{time.Seconds:00} (h:m:s)";
        }
    }
}
