namespace AppCommon.ViewModels.Decoder.Extensions
{
    using QUALETRO.Types;
    using KVMClient;

    /// <summary>Credentials extensions for sources</summary>
    public static class SourceViewModelExtensions
    {
        /// <summary>Compares <paramref name="newStreamItem"/> to a stream item view model for new credentials.</summary>
        /// <param name="sourceViewModel">Source to compare</param>
        /// <param name="newStreamItem">New stream to compare to</param>
        /// <returns>True if credentials has changed, false otherwise.</returns>
        public static bool DetectNewCredentials(this ISourceViewModel sourceViewModel, ISv2DecStreamItemViewModel newStreamItem)
        {
            // Stays false when the new stream is null, so clearing the selection never counts as a
            // credentials change.
            var newCredentials = false;

            if (newStreamItem != null)
            {
                if (sourceViewModel.StreamItem == null)
                {
                    // With no current stream, credentials count as new only if the incoming stream
                    // asks for them.
                    newCredentials = newStreamItem.AreCredentialsRequired;
                }
                else if (sourceViewModel.StreamItem.AreCredentialsRequired != newStreamItem.AreCredentialsRequired)
                {
                    // Someone toggled the credentials property on the stream item.
                    newCredentials = true;
                }
                else if (newStreamItem.AreCredentialsRequired)
                {
                    // The different streamers require different pieces of information
                    // as part of the credentials.
                    var temp = newStreamItem as Sv2DecNetReceiverStreamItemViewModel;

                    if (temp != null)
                    {
                        // UDP compares both user name and password, while WowzaRTSP only compares
                        // the passphrase, stored in the password field; any other protocol reports
                        // no change.
                        switch (temp.StreamingProtocol)
                        {
                            case StreamingProtocol.UDP_MP2TS:
                                newCredentials =
                                    (sourceViewModel.Credentials?.UserName != temp.Username) ||
                                    (sourceViewModel.Credentials?.Password != temp.Password);
                                break;
                            case StreamingProtocol.WowzaRTSP:
                                newCredentials = (sourceViewModel.Credentials?.Password != temp.Passphrase);
                                break;
                        }
                    }
                }
            }

            return newCredentials;
        }

        /// <summary>Extracts credentials information from <paramref name="newStreamItem"/> and 
        /// updates the <see cref="ISourceViewModel.Credentials"/> property.</summary>
        /// <param name="sourceViewModel">Source to update</param>
        /// <param name="newStreamItem">New stream from which to extract credentials</param>
        public static void UpdateCredentials(this ISourceViewModel sourceViewModel, ISv2DecStreamItemViewModel newStreamItem)
        {
            // Returning here leaves the existing credentials untouched.
            if (newStreamItem == null)
            {
                // If no stream is selected assume the user is instructing us to cancel the current stream.
                return;
            }

            // Reset credentials value
            sourceViewModel.Credentials = null;

            // The credentials were reset above, so a stream that does not require them always ends
            // with null credentials.
            if (newStreamItem.AreCredentialsRequired)
            {
                // This only really happens for network streams, as HDMI In strems use EDID.
                var temp = newStreamItem as Sv2DecNetReceiverStreamItemViewModel;

                if (temp != null)
                {
                    switch (temp.StreamingProtocol)
                    {
                        case StreamingProtocol.UDP_MP2TS:
                            // A credentials object is only created when at least one field has
                            // text, so empty user input keeps the value null.
                            if (!string.IsNullOrEmpty(temp.Username) || !string.IsNullOrEmpty(temp.Password))
                            {
                                sourceViewModel.Credentials = new Credentials { UserName = temp.Username, Password = temp.Password };
                            }

                            break;

                        case StreamingProtocol.WowzaRTSP:
                            if (!string.IsNullOrEmpty(temp.Passphrase))
                            {
                                // The passphrase is kept in the password field and the user name
                                // stays unset, matching what DetectNewCredentials compares.
                                sourceViewModel.Credentials = new Credentials { Password = temp.Passphrase };
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>Restore the credentials for a given source view model.</summary>
        /// <param name="sourceViewModel">Source object to restore.</param>
        public static void RestoreCredentials(this ISourceViewModel sourceViewModel)
        {
            // Clears the dirty flag and the stored credentials together, so the source again has
            // nothing to re-enter.
            sourceViewModel.IsCredentialsDirty = false;
            sourceViewModel.Credentials = null;
        }
    }
}
