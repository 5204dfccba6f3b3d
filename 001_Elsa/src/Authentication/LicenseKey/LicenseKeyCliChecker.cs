using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Authentication.LicenseKey;

/// <summary>
/// Utility class to verify the license key with the CLI tool "elsa_license_key_cli.exe",
/// in order to avoid DLL access control issues, such as "BouncyCastle".
/// </summary>
public static class LicenseKeyCliChecker
{
    /// <summary>
    /// The JsonProperty names form the input contract with the CLI tool and must match what it
    /// reads.
    /// </summary>
    private class CliInput
    {
        /// <summary>
        /// The license key token.
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; } = string.Empty;

        /// <summary>
        /// The trusted public key set in JSON.
        /// </summary>
        [JsonProperty("public_key_set_json")]
        public string PublicKeySetJson { get; set; } = string.Empty;
    }

    private class CliOutput
    {
        /// <summary>
        /// The license key claim info.
        /// </summary>
        [JsonProperty("claims")]
        public LicenseKeyClaimInfo? Claims { get; set; }

        /// <summary>
        /// Verification status: ok, or any error.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;
    }

    private static readonly ILogger? _logger = Elsa.Logging.ElsaLogger.Instance.CreateLogger(typeof(LicenseKeyCliChecker).FullName!);

    /// <summary>
    /// Verifies the license key with CLI tool and returns the claims.
    /// </summary>
    /// <param name="token">JWT string of license key</param>
    /// <param name="publicKeySetJson">The public key set JSON string</param>
    /// <returns>The license key claims</returns>
    public static LicenseKeyClaimInfo VerifyLicenseKey(string token, string publicKeySetJson)
    {
        try
        {
            var output = ExecuteCliTool(token, publicKeySetJson);
            // Empty or whitespace output is rejected before this point. Any status other than
            // exactly "ok" counts as failure, including the empty default when the field is
            // absent.
            var cliOutput = JsonConvert.DeserializeObject<CliOutput>(output);
            if (cliOutput is null)
                throw new Exception("Failed to parse CLI tool output");
            // Check the verification status.
            if (cliOutput.Status != "ok")
                throw new Exception($"License key verification failed: {cliOutput.Status}");
            // Return the claims.
            if (cliOutput.Claims == null)
                throw new Exception("License key verification result is null");
            return cliOutput.Claims;
        }
        catch (Exception ex)
        {
            // Only the message is logged. The bare throw rethrows the original exception with its
            // stack trace.
            _logger?.LogError("Failed to verify license key with CLI tool: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Executes the CLI tool to verify the license key and returns the output.
    /// </summary>
    /// <param name="token">The license key token</param>
    /// <param name="publicKeySetJson">The trusted public key set in JSON</param>
    /// <returns>The output from the CLI tool in JSON format</returns>
    private static string ExecuteCliTool(string token, string publicKeySetJson)
    {
        // The CLI tool is in the application's base directory.
        var toolPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "elsa_license_key_cli.exe");
        if (!File.Exists(toolPath))
            throw new FileNotFoundException("CLI tool not found at: " + toolPath);
        // Prepare the data to pass to the tool, in JSON format.
        var jsonInput = JsonConvert.SerializeObject(new CliInput
        {
            Token = token,
            PublicKeySetJson = publicKeySetJson
        });
        // Execute the tool.
        using (var process = new Process())
        {
            process.StartInfo.FileName = toolPath;
            // Redirecting the standard streams requires UseShellExecute to be false.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            _logger?.LogDebug("Executing CLI tool: " + toolPath);
            // Standard input is closed right after writing, so the tool sees end of input.
            process.Start();

            // Write JSON input to stdin.
            using (var jsonInputWriter = process.StandardInput)
                jsonInputWriter.Write(jsonInput);

            // Read from stdout
            string output;
            // ReadToEnd returns only once the tool closes its stdout.
            using (var reader = process.StandardOutput)
                output = reader.ReadToEnd();

            // Read from stderr (for error output)
            string error;
            using (var errorReader = process.StandardError)
                error = errorReader.ReadToEnd();

            // 30 seconds timeout
            if (!process.WaitForExit(30000))
            {
                // The process is killed if it has not exited 30000 ms (30 s) after its output has
                // been read.
                process.Kill();
                throw new System.TimeoutException("CLI tool execution timed out");
            }

            // A nonzero exit fails even when stdout holds JSON. Stderr text is appended only if it
            // is not blank.
            if (process.ExitCode != 0)
            {
                var errorMessage = $"CLI tool exited with code {process.ExitCode}";
                if (!string.IsNullOrWhiteSpace(error))
                    errorMessage += $". Error: {error}";
                throw new Exception(errorMessage);
            }

            if (string.IsNullOrWhiteSpace(output))
                throw new Exception("CLI tool produced no output");
            // Only the length is logged, so the claims never appear in the log.
            _logger?.LogDebug($"CLI tool output length: {output.Length} characters");
            return output;
        }
    }
}
