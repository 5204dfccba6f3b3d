/*
 * Checks that a file on disk has a valid Authenticode signature and that its signing certificate's
 * simple name matches an expected publisher string. VerifyTrustedPublisher runs three checks in
 * order: the file must exist, WinVerifyTrust from wintrust.dll must return 0 for it, and the
 * certificate read from the file must have a simple name equal to the expected publisher by
 * ordinal comparison. The native call receives hand-built WinTrustFileInfo and WinTrustData
 * structs, which are copied into unmanaged memory and freed in a finally block. Each failure path
 * logs, reports through the instrumentation layer and returns false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Elsa.Logging;
using Elsa.OpenTelemetry;
using Microsoft.Extensions.Logging;

namespace Elsa.AutoUpdate
{
   public static class AuthenticodeVerifier
   {
      /// <summary>
      /// Action identifier passed to both WinVerifyTrust calls, the verify pass and the close pass.
      /// </summary>
      private static readonly Guid WintrustActionGenericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

      /// <summary>
      /// VerifyFileSignature treats a return of 0 as success and any other value as failure. The
      /// data pointer must point to a WinTrustData that has already been copied into unmanaged
      /// memory.
      /// </summary>
      [DllImport("wintrust.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
      private static extern int WinVerifyTrust(IntPtr hwnd,
         [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
         IntPtr pWinTrustData);


      private enum WinTrustRevocationChecks : uint
      {
         NONE = 0x00000000,
         WHOLECHAIN = 0x00000001
      }

      private enum WinTrustUIChoice : uint
      {
         ALL = 1,
         NONE = 2,
         NOBAD = 3,
         NOGOOD = 4
      }


      [Flags]
      private enum WinTrustDataProvFlags : uint
      {
         REVOCATION_CHECK_CHAIN = 0x00000040,
         SAFER_FLAG = 0x00000100
      }

      private enum WinTrustDataUnionChoice : uint
      {
         FILE = 1
      }

      private enum WinTrustDataStateAction : uint
      {
         VERIFY = 1,
         CLOSE = 2
      }

      /// <summary>
      /// The sequential layout mirrors the native file-info struct, which the native side reads by
      /// offset, so the field order and types must not change.
      /// </summary>
      [StructLayout(LayoutKind.Sequential)]
      private struct WinTrustFileInfo
      {
         private readonly uint StructSize;

         [MarshalAs(UnmanagedType.LPWStr)] private readonly string Path;

         private readonly IntPtr FileHandle;
         private readonly IntPtr KnownSubject;

         public WinTrustFileInfo(string path)
         {
            // The first field carries the marshalled size of this struct, which the native side
            // reads before the other fields.
            StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            Path = path;
            FileHandle = IntPtr.Zero;
            KnownSubject = IntPtr.Zero;
         }
      }

      /// <summary>
      /// Field order, types and sequential layout must match the native trust-data struct because
      /// StructureToPtr copies it as is; the uint-backed enums keep each of those fields 4 bytes
      /// wide.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      private struct WinTrustData
      {
         private uint StructSize;
         private IntPtr PolicyCallbackData;
         private IntPtr SIPClientData;
         private WinTrustUIChoice UIChoice;
         private WinTrustRevocationChecks RevocationChecks;
         private WinTrustDataUnionChoice UnionChoice;
         private IntPtr FileInfoHandle;
         private WinTrustDataStateAction StateAction;
         private IntPtr StateData;
         [MarshalAs(UnmanagedType.LPWStr)] private string? URLReference;
         private WinTrustDataProvFlags ProvFlags;
         private uint UIContext;

         /// <summary>
         /// Builds a request with no UI, no revocation checks and provider flags of 0, aimed at the
         /// file described by the unmanaged WinTrustFileInfo pointer. Only the state action differs
         /// between the verify call and the close call.
         /// </summary>
         public static WinTrustData Create(IntPtr fileInfoHandle, WinTrustDataStateAction stateAction)
         {
            return new WinTrustData
            {
               StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData)),
               PolicyCallbackData = IntPtr.Zero,
               SIPClientData = IntPtr.Zero,
               UIChoice = WinTrustUIChoice.NONE,
               RevocationChecks = WinTrustRevocationChecks.NONE,
               UnionChoice = WinTrustDataUnionChoice.FILE,
               FileInfoHandle = fileInfoHandle,
               StateAction = stateAction,
               StateData = IntPtr.Zero,
               URLReference = null,
               ProvFlags = 0,
               UIContext = 0
            };
         }
      }


      /// <summary>
      /// Both the logger and the instrumentation instance are looked up again on every access
      /// rather than cached.
      /// </summary>
      private static ILogger Logger => ElsaLogger.Instance.CreateLogger(typeof(AuthenticodeVerifier));
      private static IInstrumentation Instrumentation => Elsa.OpenTelemetry.Instrumentation.Instance;

      /// <summary>
      /// Vérifie si le fichier est signé avec le certificat de l'éditeur de confiance
      /// </summary>
      /// <param name="filePath">Path du fichier à vérifier</param>
      /// <returns>true si le fichier est signé avec le certificat de l'éditeur de confiance, false sinon</returns>
      public static bool VerifyTrustedPublisher(string filePath)
      {
         // The public entry point fixes the expected publisher to the constant at the end of the
         // class, while the internal overload lets code in the same assembly pass any name.
         return VerifyTrustedPublisher(filePath, TRUSTED_PUBLISHER);
      }

      internal static bool VerifyTrustedPublisher(string filePath, string trustedPublisher)
      {
         // The outer catch turns any unexpected exception into false, so callers only ever get a
         // boolean result.
         try
         {
            // Vérifier si le fichier existe
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
               // A null path is recorded as an empty string in the report data.
               ReportVerificationError(
                  "Authenticode verification failed: file not found",
                  $"Authenticode verification failed for '{filePath}': File not found.",
                  new Dictionary<string, object> { ["FilePath"] = filePath ?? string.Empty }
               );
               return false;
            }

            // Vérifier la signature Authenticode avec WinVerifyTrust
            if (!VerifyFileSignature(filePath)) return false;

            // Extraire et vérifier le certificat
            var cert = GetCertificateFromFile(filePath);
            // A null certificate means CreateFromSignedFile threw; GetCertificateFromFile has
            // already logged that exception, and this step adds a reported failure.
            if (cert == null)
            {
               ReportVerificationError(
                  "Authenticode verification failed: cannot read certificate",
                  $"Authenticode verification failed for '{filePath}': Cannot read certificate.",
                  new Dictionary<string, object> { ["FilePath"] = filePath }
               );
               return false;
            }

            // The certificate is disposed after the publisher comparison returns, whether it
            // succeeds or fails.
            using (cert)
            {
               return VerifyCertificateForPublisher(cert, trustedPublisher, filePath);
            }

         }
         catch (Exception ex)
         {
            Logger.LogError(ex, "Authenticode verification failed for '{FilePath}': {ExceptionType}: {Message}", filePath, ex.GetType().Name, ex.Message);
            Instrumentation.CaptureException(ex);
            return false;
         }
      }

      /// <summary>
      /// Shared failure path: it writes an error log, then adds the short message under the Message
      /// key of the caller's dictionary (changing that dictionary) and sends everything as an
      /// error-level message.
      /// </summary>
      private static void ReportVerificationError(string message, string logMessage, IDictionary<string, object> data)
      {
         Logger.LogError("{LogMessage} ({Message})", logMessage, message);
         data["Message"] = message;
         Instrumentation.CaptureMessage(logMessage, global::Sentry.SentryLevel.Error, data);
      }

      /// <summary>
      /// Vérifie la signature Authenticode avec WinVerifyTrust
      /// </summary>
      /// <param name="filePath">Path du fichier à vérifier</param>
      /// <returns>true si la signature est valide, false sinon</returns>
      private static bool VerifyFileSignature(string filePath)
      {
         // Both pointers start at zero so the finally block can tell which allocations happened if
         // an earlier step throws.
         IntPtr fileInfoPtr = IntPtr.Zero;
         IntPtr winTrustDataPtr = IntPtr.Zero;

         try
         {
            WinTrustFileInfo fileInfo = new WinTrustFileInfo(filePath);
            // The file-info struct is copied to unmanaged memory because WinTrustData only refers
            // to it through a pointer.
            fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            // The false argument tells StructureToPtr not to release an older structure, because
            // the newly allocated block holds none.
            Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);

            var trustData = WinTrustData.Create(fileInfoPtr, WinTrustDataStateAction.VERIFY);

            winTrustDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustData)));
            Marshal.StructureToPtr(trustData, winTrustDataPtr, false);

            var guid = WintrustActionGenericVerifyV2;
            // A zero window handle together with UIChoice NONE means the call shows no dialog.
            int result = WinVerifyTrust(IntPtr.Zero, guid, winTrustDataPtr);

            // Any nonzero code fails the check. The report shows the code as 8 hex digits; for
            // example, -1 becomes FFFFFFFF.
            if (result != 0)
            {
               ReportVerificationError(
                  "Authenticode verification failed: signature invalid",
                  $"Authenticode verification failed for '{filePath}': Signature invalid (code: {result})",
                  new Dictionary<string, object> { ["FilePath"] = filePath, ["ErrorCode"] = result.ToString("X8") }
               );
               return false;
            }

            return true;
         }
         catch (Exception ex)
         {
            Logger.LogError(ex, "Authenticode verification failed for '{FilePath}': {ExceptionType}: {Message}", filePath, ex.GetType().Name, ex.Message);
            Instrumentation.CaptureException(ex);
            return false;
         }
         finally
         {
            // Cleanup only runs if the verify request was allocated. It builds a second
            // WinVerifyTrust request with state action CLOSE in its own unmanaged block, and it
            // swallows any exception from that call so the frees below still run.
            if (winTrustDataPtr != IntPtr.Zero)
            {
               try
               {
                  var closeData = WinTrustData.Create(fileInfoPtr, WinTrustDataStateAction.CLOSE);
                  IntPtr closeDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustData)));
                  try
                  {
                     Marshal.StructureToPtr(closeData, closeDataPtr, false);
                     var guid = WintrustActionGenericVerifyV2;
                     WinVerifyTrust(IntPtr.Zero, guid, closeDataPtr);
                  }
                  finally
                  {
                     Marshal.FreeHGlobal(closeDataPtr);
                  }
               }
               catch
               {
               }

               Marshal.FreeHGlobal(winTrustDataPtr);
            }

            // The file info is freed last, after both native calls that point to it have returned.
            if (fileInfoPtr != IntPtr.Zero)
            {
               Marshal.FreeHGlobal(fileInfoPtr);
            }
         }
      }

      /// <summary>
      /// Gets the publisher certificate from a signed file
      /// </summary>
      /// <param name="filePath">Path to the file</param>
      /// <returns>The certificate or null if not found</returns>
      private static X509Certificate2? GetCertificateFromFile(string filePath)
      {
         // Any exception thrown while reading the embedded signer certificate is logged, and the
         // method returns null.
         try
         {
            X509Certificate certificate = X509Certificate.CreateFromSignedFile(filePath);
            // The certificate is wrapped in X509Certificate2 so GetNameInfo is available; the
            // caller owns the result and disposes it.
            return new X509Certificate2(certificate);
         }
         catch (Exception ex)
         {
            Logger.LogError(ex, "Failed while getting certificate from file '{FilePath}': {ExceptionType}: {Message}", filePath, ex.GetType().Name, ex.Message);

            return null;
         }
      }

      /// <summary>
      /// Vérifie si le certificat correspond à l'éditeur de confiance
      /// </summary>
      /// <param name="cert">Certificat à vérifier</param>
      /// <param name="trustedPublisher">Nom de l'éditeur de confiance</param>
      /// <param name="filePath">Path du fichier (pour logging)</param>
      /// <returns>true si le certificat correspond à l'éditeur de confiance</returns>
      internal static bool VerifyCertificateForPublisher(X509Certificate2 cert, string trustedPublisher, string filePath)
      {
         // Only the simple name is compared, so the other subject fields take no part in the
         // decision.
         var simpleName = GetCertificateSimpleName(cert);

         // The match is exact and ordinal, so case and spacing count. An empty simple name never
         // matches, even if the expected name is empty.
         if (!string.IsNullOrEmpty(simpleName) && string.Equals(simpleName, trustedPublisher, StringComparison.Ordinal))
         {
            Logger.LogInformation("Authenticode verification succeeded for '{FilePath}' with trusted publisher", filePath);
            
            return true;
         }
         
         // The report includes the full subject so a mismatch shows which subject the file was
         // actually signed for.
         ReportVerificationError(
            "Authenticode verification failed: untrusted publisher",
            $"Authenticode verification failed for '{filePath}': Expected '{trustedPublisher}', but certificate is for: '{cert.Subject}'",
            new Dictionary<string, object> { ["FilePath"] = filePath, ["ExpectedPublisher"] = trustedPublisher, ["CertificateSubject"] = cert.Subject, ["CertificateSimpleName"] = simpleName });

         return false;
      }

      /// <summary>
      /// Extrait le nom simple du certificat
      /// </summary>
      /// <param name="cert">Certificat dont on veut extraire le nom</param>
      /// <returns>Le nom simple du certificat ou une chaîne vide en cas d'erreur</returns>
      private static string GetCertificateSimpleName(X509Certificate2 cert)
      {
         try
         {
            // The false argument selects the subject name rather than the issuer. A null result or
            // any exception becomes an empty string, which the caller treats as a mismatch.
            return cert.GetNameInfo(X509NameType.SimpleName, false) ?? string.Empty;
         }
         catch
         {
            return string.Empty;
         }
      }


      /// <summary>
      /// Expected simple name that the public overload uses.
      /// </summary>
      private const string TRUSTED_PUBLISHER = "NORSADEX Inc.";
   }
}
