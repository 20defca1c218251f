/*
 * Decides whether the application counts as activated and blocks methods marked with
 * EligibilityAttribute when it is not. Activation first pings a host to check connectivity. When
 * offline, it validates a stored activation file against the registry MachineGuid and counts cold
 * starts in that file; when no such file exists, it keeps a trial record in a separate encrypted
 * file instead. When online, it posts the license key and machine id to a licensing endpoint and
 * rebuilds the activation file from the response. The first read of IsActivated triggers one
 * automatic activation, and later changes come from Activate or Transfer. Results are held in
 * isActivated, lastValidationResult and lastActivationDate.
 */
using Evvavan.Model.Extensions;
using Evvavan.Model.Ling;
using GalaSoft.MvvmLight.Ioc;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Evvavan.Dependencies
{
    public class LingManager : ILingManager
    {
        private const string apiActivate = "https://licensing.example/api/license/activate";
        private const string apiTransfer = "https://licensing.example/api/license/transfer";
        /// <summary>
        /// Written only by InternalActivate and read through IsActivated; an exception caught by
        /// the outer handler leaves the previous value in place.
        /// </summary>
        private bool isActivated = false;
        private ResourceManager resourceManager;
        private ILog logger;

        /// <summary>
        /// Set through the LicenseKey setter, either by the user or when reading the offline
        /// activation file, so it is always upper-cased and trimmed.
        /// </summary>
        private string licenseKey;

        /// <summary>
        /// Raised by CheckEligible before it returns false, so the UI can show the message carried
        /// in the EligibilityResult.
        /// </summary>
        public event EventHandler<EligibilityResult> EligibilityFailed;

        /// <summary>
        /// Path containing the offline activation data.
        /// </summary>
        private string ActivationDataPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvvaVan", "actv.bm");

        /// <summary>
        /// Key passed to StringCipher for both encrypting and decrypting the trial file.
        /// </summary>
        private const string trv = "YOUR-TRIAL-CIPHER-KEY";
        /// <summary>
        /// Number of days allowed after the stored trial date: 15 days after still passes, while 16
        /// days after sets TrialExpired.
        /// </summary>
        private const int trvd = 15;
        private string TrvDataPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvvaVan", "trv.bm");

        /// <summary>
        /// Static, so the automatic activation in IsActivated runs once per process across all
        /// instances, not once per instance.
        /// </summary>
        private static int initialized = 0;
        private static readonly object objectLock = new object();

        private DateTime lastActivationDate;

        /// <summary>
        /// The date of the last activation.
        /// </summary>
        public DateTime LastActivationDate => lastActivationDate;

        private LicenseValidationResult lastValidationResult;

        /// <summary>
        /// The last license validation result.
        /// </summary>
        public LicenseValidationResult LastActivationResult => lastValidationResult;

        /// <summary>
        /// Determines whether the BIMs is activated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is activated; otherwise, <c>false</c>.
        /// </value>
        public bool IsActivated
        {
            get
            {
                lock (objectLock)
                {
                    // Exchange returns the old value and stores 1, so only the first reader sees
                    // 0. It runs Activate synchronously while holding the lock, which makes
                    // concurrent readers wait through the ping and any web request.
                    if (Interlocked.Exchange(ref initialized, 1) == 0)
                    {
                        Activate(false);
                    }
                    return isActivated;
                }
            }
        }

        /// <summary>
        /// The userDefined license key.
        /// </summary>
        public string LicenseKey
        {
            get => licenseKey;
            set
            {
                // The value " abcde-fghij " becomes "ABCDE-FGHIJ"; a null value stays null because
                // of the null-conditional calls.
                value = value?.ToUpper()?.Trim();
                licenseKey = value;
            }
        }

        public LingManager()
        {
            resourceManager = new ResourceManager("Evvavan.Resources.lang", Assembly.GetExecutingAssembly());
            logger = LogManager.GetLogger("LingManager");
        }

        /// <summary>
        /// Checks if the currently input license key is syntactically valid.
        /// </summary>
        /// <returns>True if the key is syntactically valid. False otherwise.</returns>
        public bool CheckLicenseKeySyntax()
        {
            if (String.IsNullOrEmpty(licenseKey))
                return false;

            // The pattern requires five groups of exactly five characters joined by four hyphens,
            // 29 characters in total. The dot accepts any character except a newline, so
            // "AAAAA-BBBBB-CCCCC-DDDDD-EEEEE" matches but so would a key with hyphens inside a
            // group.
            var regex = "^(.{5}-){4}(.{5})$";

            return Regex.IsMatch(LicenseKey, regex);
        }

        /// <summary>
        /// Checks if the given method is elligible for execution, based on the eligibility attribute.
        /// </summary>
        /// <param name="owningType">Type which owns the method.</param>
        /// <param name="method">Name of the method.</param>
        /// <returns></returns>
        public bool CheckEligible(Type owningType, string method)
        {
            try
            {
                // Only non-public instance methods are searched, so a public or static method is
                // not found and is treated as eligible. Overloaded names make GetMethod throw, and
                // the catch below turns that into false.
                var mi = owningType.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
                if (mi != null)
                {
                    var eligibilityAttribute = mi.GetCustomAttribute<EligibilityAttribute>();
                    if (eligibilityAttribute != null)
                    {
                        switch (eligibilityAttribute.Criteria)
                        {
                            case EligibilityCriteria.Activated:
                                // Reading IsActivated may run the first activation here, including
                                // its network calls.
                                if (!IsActivated)
                                {
                                    EligibilityFailed?.Invoke(this, new EligibilityResult
                                    {
                                        Action = eligibilityAttribute.Action,
                                        Result = false,
                                        Message = !string.IsNullOrEmpty(eligibilityAttribute.ResourceKey) ?
                                            resourceManager.GetString(eligibilityAttribute.ResourceKey) : string.Empty
                                    });
                                    return false;
                                }
                                break;
                            case EligibilityCriteria.ProjectItemCount:
                                // Activated installs have no item limit; only non-activated ones
                                // are counted.
                                if (!IsActivated)
                                {
                                    // A CriteriaParameter that is missing or not numeric throws,
                                    // which the catch turns into a false result with no event
                                    // raised.
                                    var allowed = Int32.Parse(eligibilityAttribute.CriteriaParameter);
                                    if (!CheckProjectItemCount(allowed))
                                    {
                                        EligibilityFailed?.Invoke(this, new EligibilityResult
                                        {
                                            Action = eligibilityAttribute.Action,
                                            Result = false,
                                            Message = !string.IsNullOrEmpty(eligibilityAttribute.ResourceKey) ?
                                                string.Format(resourceManager.GetString(eligibilityAttribute.ResourceKey), allowed) : string.Empty
                                        });
                                        return false;
                                    }
                                }
                                break;
                            // Methods with any other criteria value pass.
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "CheckEligible");
                return false;
            }

            return true;
        }

        /// <summary>
        /// When manual is true, the online path sends the key currently held in LicenseKey instead
        /// of the one stored in the activation file.
        /// </summary>
        public void Activate(bool manual = false)
        {
            logger.Info("Initiating EvvaVan activation...");
            InternalActivate(apiActivate, manual);
        }

        /// <summary>
        /// Transfer always uses the held key, because manual is forced to true.
        /// </summary>
        public void Transfer()
        {
            logger.Info("Initiating EvvaVan transfer...");
            InternalActivate(apiTransfer, true);
        }

        /// <summary>
        /// Has three outcomes: an offline check of the stored file, trial bookkeeping when there is
        /// no file, or an online request. Each path that returns sets isActivated; most also set
        /// lastValidationResult.
        /// </summary>
        private void InternalActivate(string url, bool manual)
        {
            try
            {
                if (!CheckInternetConnection())
                {
                    logger.Warn("No internet connection is available, checking for offline activation data...");

                    // With no connection and no activation file, only the trial record is updated
                    // and the application stays not activated.
                    if (!File.Exists(ActivationDataPath))
                    {
                        logger.Error("No offline activation data is available. EvvaVan has not been activated yet.");
                        logger.Error("Aborting activation.");
                        if (!File.Exists(TrvDataPath))
                        {
                            // On first use, the trial file stores today's date in invariant
                            // MM/dd/yy form and a count of 1, joined by '#'.
                            var dt = $"{DateTime.Now.ToString("MM/dd/yy", CultureInfo.InvariantCulture)}";
                            var tr = $"{1}";
                            var enc = StringCipher.Encrypt(string.Join("#", dt, tr), trv);
                            File.WriteAllText(TrvDataPath, enc);
                        }
                        else
                        {
                            var cipher = File.ReadAllText(TrvDataPath);
                            var dec = StringCipher.Decrypt(cipher, trv);
                            var parts = dec.Split('#');

                            var last = DateTime.ParseExact(parts[0], "MM/dd/yy", CultureInfo.InvariantCulture);
                            var reqs = Int32.Parse(parts[1]);

                            var span = DateTime.Now.Subtract(last);
                            // The stored count is parsed but then replaced by the whole days since
                            // the stored date. For example, a date 10 days ago gives 10.
                            reqs = span.Days;

                            if (reqs > trvd)
                            {
                                // TrialExpired is recorded here, but isActivated is set to false
                                // just below on both paths.
                                lastValidationResult = LicenseValidationResult.TrialExpired;
                            }
                            else
                            {
                                // The original date is written back unchanged, so the trial start
                                // never moves forward; only the day count is refreshed.
                                dec = StringCipher.Encrypt(string.Join("#", last.ToString("MM/dd/yy", CultureInfo.InvariantCulture), reqs), trv);
                                File.WriteAllText(TrvDataPath, dec);
                            }
                        }

                        isActivated = false;
                        return;
                    }

                    logger.Info("Offline activation data is available, validating...");

                    var lines = File.ReadAllText(ActivationDataPath).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                    var activationDate = lines[0];
                    var licenseKeyBase64 = lines[1];
                    var entireSignedMessage = lines[2].Split('#');
                    var remainingColdStartsEncMessage = entireSignedMessage[0];
                    var remainingColdStartsEncKeyModMessage = entireSignedMessage[1];
                    var originalColdStartsMessage = entireSignedMessage[2];
                    // The fourth field is missing until the first offline start writes it.
                    var currentColdStartMessage = entireSignedMessage.Length >= 4 ?
                        entireSignedMessage[3] : null;

                    var machineId = GetMachineGuid();

                    var remainingColdStartsEncKeyMod = Convert.FromBase64String(remainingColdStartsEncKeyModMessage);
                    // FromByteArray turns the decoded key material into the RSA parameters
                    // imported below.
                    var remainingColdStartsRsaParams = remainingColdStartsEncKeyMod.FromByteArray();

                    // Going through the property normalizes the stored key in the same way as user
                    // input.
                    LicenseKey = Encoding.Unicode.GetString(Convert.FromBase64String(licenseKeyBase64));
                    // This uses culture-dependent parsing, unlike the exact formats tried in the
                    // online branch.
                    lastActivationDate = DateTime.Parse(activationDate);

                    var rsacsp = new RSACryptoServiceProvider();
                    rsacsp.ImportParameters(remainingColdStartsRsaParams);

                    // Passing false selects PKCS#1 v1.5 padding instead of OAEP; the decrypted
                    // bytes are read as UTF-16 JSON.
                    var remainingColdStartsDec = rsacsp.Decrypt(Convert.FromBase64String(originalColdStartsMessage), false);
                    var remainingColdStartsJson = Encoding.Unicode.GetString(remainingColdStartsDec);
                    var json = JsonConvert.DeserializeObject<JObject>(remainingColdStartsJson);
                    // Property "a" of the payload must equal this machine's GUID, which ties the
                    // file to one machine.
                    var machineIdExpected = json["a"].ToString();

                    if (machineId != machineIdExpected)
                    {
                        logger.Error("Failed to validate the offline activation data.");
                        logger.Error("Aborting activation.");
                        lastValidationResult = LicenseValidationResult.InvalidLicense;
                        isActivated = false;
                        return;
                    }

                    logger.Info("Offline activation data is still valid.");

                    logger.Info("Checking for cold start rights...");

                    // The first offline start writes a count of 1 and is allowed without checking
                    // the limit.
                    if (string.IsNullOrEmpty(currentColdStartMessage))
                    {
                        var currentRun = 1;
                        var currentRunString = currentRun.ToString();
                        // The counter is only base64 of UTF-16 text, not encrypted like the
                        // allowed count.
                        var currentRunCold = Convert.ToBase64String(Encoding.Unicode.GetBytes(currentRunString));

                        var sb = new StringBuilder();
                        sb.Append(activationDate).Append(Environment.NewLine)
                            .Append(licenseKeyBase64).Append(Environment.NewLine)
                            .Append(remainingColdStartsEncMessage).Append('#')
                            .Append(remainingColdStartsEncKeyModMessage).Append('#')
                            .Append(originalColdStartsMessage).Append('#')
                            .Append(currentRunCold);

                        // The file is deleted and then rewritten. If the write fails, no
                        // activation file is left, and the next offline run falls back to the
                        // trial path.
                        File.Delete(ActivationDataPath);
                        File.WriteAllText(ActivationDataPath, sb.ToString());

                        logger.Info("Cold start allowed.");
                        logger.Info("License is temporarily activated offline.");

                        isActivated = true;
                        return;
                    }
                    else
                    {
                        // The allowed count comes from RSA-decrypting the first field with the
                        // same imported key.
                        var originalClodStartsAllowed = Int32.Parse(Encoding.Unicode.GetString(rsacsp.Decrypt(Convert.FromBase64String(remainingColdStartsEncMessage), false)));
                        var currentColdStartRequests = Int32.Parse(Encoding.Unicode.GetString(Convert.FromBase64String(currentColdStartMessage)));

                        // With 3 allowed, a stored count of 3 is refused. A stored count of 2
                        // passes and is saved as 3.
                        if (currentColdStartRequests >= originalClodStartsAllowed)
                        {
                            logger.Error("Cold start no longer allowed.");
                            logger.Error("Aborting activation.");
                            lastValidationResult = LicenseValidationResult.ColdStartExceeded;
                            isActivated = false;
                            return;
                        }

                        currentColdStartRequests++;

                        var curReqStr = currentColdStartRequests.ToString();
                        var curReqCold = Convert.ToBase64String(Encoding.Unicode.GetBytes(curReqStr));

                        var sb = new StringBuilder();
                        sb.Append(activationDate).Append(Environment.NewLine)
                            .Append(licenseKeyBase64).Append(Environment.NewLine)
                            .Append(remainingColdStartsEncMessage).Append('#')
                            .Append(remainingColdStartsEncKeyModMessage).Append('#')
                            .Append(originalColdStartsMessage).Append('#')
                            .Append(curReqCold);

                        File.Delete(ActivationDataPath);
                        File.WriteAllText(ActivationDataPath, sb.ToString());

                        logger.Info("Cold start allowed.");
                        logger.Info("License is temporarily activated offline.");

                        isActivated = true;
                    }
                }
                else
                {
                    logger.Info("Internet is available. Checking for offline activation data...");

                    string key = null;
                    string keyb64 = null;

                    if (!File.Exists(ActivationDataPath))
                    {
                        // With a connection but no file and no key entered, the same trial
                        // bookkeeping as the offline path runs.
                        if (string.IsNullOrEmpty(LicenseKey))
                        {
                            logger.Error("No offline activation data is available. EvvaVan has not been activated yet.");
                            logger.Error("Aborting activation.");

                            if (!File.Exists(TrvDataPath))
                            {
                                var dt = $"{DateTime.Now.ToString("MM/dd/yy", CultureInfo.InvariantCulture)}";
                                var tr = $"{1}";
                                var enc = StringCipher.Encrypt(string.Join("#", dt, tr), trv);
                                File.WriteAllText(TrvDataPath, enc);
                            }
                            else
                            {
                                var cipher = File.ReadAllText(TrvDataPath);
                                var dec = StringCipher.Decrypt(cipher, trv);
                                var parts = dec.Split('#');

                                var last = DateTime.ParseExact(parts[0], "MM/dd/yy", CultureInfo.InvariantCulture);
                                var reqs = Int32.Parse(parts[1]);

                                var span = DateTime.Now.Subtract(last);
                                reqs = span.Days;

                                if (reqs > trvd)
                                {
                                    lastValidationResult = LicenseValidationResult.TrialExpired;
                                }
                                else
                                {
                                    dec = StringCipher.Encrypt(string.Join("#", last.ToString("MM/dd/yy", CultureInfo.InvariantCulture), reqs), trv);
                                    File.WriteAllText(TrvDataPath, dec);
                                }
                            }

                            isActivated = false;
                            return;
                        }
                        else
                        {
                            // A key entered by the user is used for a first online activation and
                            // base64-encoded so it can be stored in the file later.
                            key = LicenseKey;
                            keyb64 = Convert.ToBase64String(Encoding.Unicode.GetBytes(key));
                        }
                    }
                    else
                    {
                        logger.Info("Offline activation data available.");

                        var lines = File.ReadAllText(ActivationDataPath).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                        var activationDate = lines[0];

                        try
                        {
                            // The slash-separated form is tried first, then the dash-separated
                            // form. If both fail, the exception reaches the outer catch and leaves
                            // isActivated unchanged.
                            lastActivationDate = DateTime.ParseExact(activationDate.ToString(), "MM/dd/yy H:mm:ss", null);
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                lastActivationDate = DateTime.ParseExact(activationDate.ToString(), "MM-dd-yy H:mm:ss", null);
                            }
                            catch (Exception e2)
                            {
                                throw e2;
                            }
                        }

                        // The stored key is decoded from base64 UTF-16 back into text.
                        keyb64 = lines[1];
                        key = Encoding.Unicode.GetString(Convert.FromBase64String(keyb64));
                    }

                    // If the stored key decodes to an empty string, no request is sent and
                    // activation fails.
                    if (!string.IsNullOrEmpty(key))
                    {
                        var machineId = GetMachineGuid();
                        try
                        {
                            using (var client = new WebClient())
                            {
                                logger.Info("Executing online activation...");

                                client.Headers.Add("User-Agent", "EVVAVAN YOUR-CLIENT-ID");
                                client.Headers.Add("Content-Type", "application/json");

                                // A manual call replaces the stored key with the one currently
                                // held, so Transfer or a manual Activate can switch to a newly
                                // entered license.
                                if (manual)
                                {
                                    key = licenseKey;
                                    keyb64 = Convert.ToBase64String(Encoding.Unicode.GetBytes(key));
                                }

                                // The request body is JSON with "l" holding the license key and
                                // "m" holding the machine GUID.
                                var json = JsonConvert.SerializeObject(new
                                {
                                    l = key,
                                    m = machineId
                                });

                                // UploadString sends a POST by default; network or HTTP errors go
                                // to the catch below, which records UnexpectedError.
                                var resultString = client.UploadString(url, json);
                                var responseJson = JsonConvert.DeserializeObject<JObject>(resultString);

                                // A missing or non-boolean "success" or "result" field throws and
                                // is handled as UnexpectedError.
                                var success = (bool)responseJson["success"];
                                var result = (LicenseValidationResult)(Int32)responseJson["result"];

                                // The server's result is kept even when the request succeeds, so
                                // LastActivationResult shows whatever status code the server
                                // returned.
                                lastValidationResult = result;

                                if (!success)
                                {
                                    logger.Error($"Online activation resulted in failure. Status: {responseJson["result"]}.");
                                    logger.Error("Aborting activation.");
                                    isActivated = false;
                                    return;
                                }

                                var cold = responseJson["cold"];
                                var pubk = responseJson["pubk"];
                                var data = responseJson["data"];
                                var date = responseJson["date"];

                                var sb = new StringBuilder();
                                // The rebuilt file has only three '#' fields, so the next offline
                                // start finds no counter and begins again at 1.
                                sb.Append(date).Append(Environment.NewLine)
                                    .Append(keyb64).Append(Environment.NewLine)
                                    .Append(cold).Append('#')
                                    .Append(pubk).Append('#')
                                    .Append(data);

                                // The old file is removed before writing, so a failed write leaves
                                // no activation data behind.
                                File.Delete(ActivationDataPath);
                                File.WriteAllText(ActivationDataPath, sb.ToString());

                                logger.Info("Online activation successful.");

                                try
                                {
                                    // If parsing fails here, the inner catch marks the application
                                    // not activated even though the new file has already been
                                    // written.
                                    lastActivationDate = DateTime.ParseExact(date.ToString(), "MM/dd/yy H:mm:ss", null);
                                }
                                catch (Exception ex)
                                {
                                    try
                                    {
                                        lastActivationDate = DateTime.ParseExact(date.ToString(), "MM-dd-yy H:mm:ss", null);
                                    }
                                    catch (Exception e2)
                                    {
                                        throw e2;
                                    }
                                }

                                isActivated = true;
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.LogException(ex, "Exception occured during online activation request sending.");
                            lastValidationResult = LicenseValidationResult.UnexpectedError;
                            isActivated = false;
                            return;
                        }
                    }
                    else
                    {
                        // This is reached when an existing activation file decodes to an empty
                        // key.
                        logger.Error("Failed to retrieve license key.");
                        logger.Error("Aborting activation.");
                        isActivated = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions here, such as a malformed activation file or trial file, leave
                // isActivated and lastValidationResult as they were before the call.
                logger.LogException(ex, "Unhandled exception during activation.");
            }
        }

        /// <summary>
        /// Project file count check.
        /// </summary>
        /// <param name="allowedProjectItems"></param>
        /// <returns></returns>
        private bool CheckProjectItemCount(int allowedProjectItems)
        {
            // The comparison is strict: with 10 allowed, a project with 9 files passes and one
            // with 10 fails. A missing project throws, and CheckEligible turns that into false.
            return SimpleIoc.Default.GetInstance<IProjectManager>().GetProject().ProjectFiles.Count <
                   allowedProjectItems;
        }


        /// <summary>
        /// Always reads the 64-bit registry view, so a 32-bit process gets the same value as a
        /// 64-bit one. It throws when the key or value is absent, and the callers' catch blocks
        /// handle that.
        /// </summary>
        private string GetMachineGuid()
        {
            string location = @"SOFTWARE\Microsoft\Cryptography";
            string name = "MachineGuid";

            using (RegistryKey localMachineX64View =
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey rk = localMachineX64View.OpenSubKey(location))
                {
                    if (rk == null)
                        throw new KeyNotFoundException(
                            string.Format("Key Not Found: {0}", location));

                    object machineGuid = rk.GetValue(name);
                    if (machineGuid == null)
                        throw new IndexOutOfRangeException(
                            string.Format("Index Not Found: {0}", name));

                    return machineGuid.ToString();
                }
            }
        }

        /// <summary>
        /// Treats one successful ping with a 1000 ms timeout and a 32-byte buffer as being online.
        /// Any other status or exception counts as offline and sends activation down the offline
        /// path.
        /// </summary>
        private bool CheckInternetConnection()
        {
            try
            {
                logger.Info("Internet connection check...");
                Ping myPing = new Ping();
                string host = "google.com";
                byte[] buffer = new byte[32];
                int timeout = 1000;
                PingOptions pingOptions = new PingOptions();
                PingReply reply = myPing.Send(host, timeout, buffer, pingOptions);
                if (reply.Status == IPStatus.Success)
                {
                    logger.Info("PING successful, internet is available.");
                    return true;
                }
                else
                {
                    logger.Error($"PING returned status {reply.Status}, probably there is no internet available on the machine.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception occured during internet check.");
                return false;
            }
        }
    }
}
