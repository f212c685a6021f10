/*
 * Exposes the same client access contract through two WCF service classes with identical bodies,
 * one of which is named for HTTPS. Almost every operation is a thin pass-through to
 * MasterClass.SharedService, usually adding the caller's identity name so list and configuration
 * changes apply to that user. Spam and legitimate-mail reports can arrive in pieces, and each
 * class keeps that state in instance fields between calls. Raw message bytes collect in one
 * MemoryStream from a FIRST_CHUNK call to a LAST_CHUNK call. Body text collects per Guid until a
 * call sets streamBodyFinished, and only then is the assembled message handed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Security.Principal;
using System.Security.Cryptography;
using System.IO;

using MEC.Configuration.Base;
using SelraNix.Configuration;

namespace MailEssentialsClientService
{
	/// <summary>
	/// AspNetCompatibilityRequirements Allowed lets the host run with or without ASP.NET
	/// compatibility mode, and AddressFilterMode.Any makes WCF accept a message whatever its To
	/// address. That matters when the endpoint is reached through an address other than the one it
	/// was configured with.
	/// </summary>
	[AspNetCompatibilityRequirements( RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed )]
	[ServiceBehavior( AddressFilterMode = AddressFilterMode.Any )]
	public class FormsClientAccessServiceHttps : IClientAccessService
	{
		/// <summary>
		/// Passed as the category argument to every LogDebug and LogError call in this class, so
		/// its log lines can be filtered as one group.
		/// </summary>
		private string category = "ClientAccessService";
		/// <summary>
		/// Holds partial body text keyed by the client's identifier, for the Props overloads of
		/// both AddToLegit and AddToSpam. Entries are added on the first call for an identifier and
		/// removed once streamBodyFinished is true.
		/// </summary>
		private Dictionary<Guid, string> bodies = new Dictionary<Guid, string>( );
		/// <summary>
		/// The buffer that the byte-chunk overloads of both AddToLegit and AddToSpam write into. It
		/// is one per instance, so chunks from the two operations land in the same buffer if they
		/// are interleaved on one instance.
		/// </summary>
		private System.IO.MemoryStream stream = new System.IO.MemoryStream( );

		#region WCF Operations

		/// <summary>
		/// Sends the address together with the caller's WCF identity name. SharedService can then
		/// record or check who made the change, because the global list itself is not per user.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToGlobalBlocklist( string blocklistedEmail )
		{
			return MasterClass.SharedService.AddToGlobalBlocklist( blocklistedEmail, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToGlobalWhitelist( string whitelistedEmail )
		{
			return MasterClass.SharedService.AddToGlobalWhitelist( whitelistedEmail, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		/// <summary>
		/// Receives a raw message in pieces: a FIRST_CHUNK call, any number of middle calls, then a
		/// LAST_CHUNK call. The assembled bytes are submitted only on the last call. SUCCESS here
		/// means only that no exception was thrown.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToLegit( byte[] chunk, ClientAccessChunkStat status )
		{
			MasterClass.LogDebug( "AddToLegit-ByteArray...", this.category );

			try
			{
				// Clears whatever an earlier, unfinished upload left behind. Setting Position to 0
				// before SetLength(0) means the next Write starts at offset 0.
				if ( status == ClientAccessChunkStat.FIRST_CHUNK )
				{
					this.stream.Position = 0;
					this.stream.SetLength( 0 );
					MasterClass.LogDebug( "AddToLegit-ByteArray...Stream reset", this.category );
				}
				// A null chunk is skipped rather than written, so a LAST_CHUNK call with no data
				// still submits what was buffered. For example, chunks of 4096, 4096 and 1000
				// bytes followed by a null LAST_CHUNK give a total length of 9192.
				if ( chunk != null )
				{
					this.stream.Write( chunk, 0, chunk.Length );
					MasterClass.LogDebug( String.Format( "AddToLegit-ByteArray...Chunk written. Total length is {0}", this.stream.Length ), this.category );
				}
				// Checked after the write, so the data carried by the LAST_CHUNK call itself is
				// part of the submitted array.
				if ( status == ClientAccessChunkStat.LAST_CHUNK )
				{
					MasterClass.LogDebug( "AddToLegit-ByteArray...Finished writing stream", this.category );
					// ToArray copies every byte written, whatever the current Position. The return
					// value of SharedService.AddToLegit is not looked at, so this method reports
					// SUCCESS even if that call returns FAILURE.
					MasterClass.SharedService.AddToLegit( this.stream.ToArray(), ServiceSecurityContext.Current.PrimaryIdentity.Name );
					MasterClass.LogDebug( "AddToLegit-ByteArray...Stream passed to Bayesian", this.category );
					// The reset runs only when the submit does not throw. If it throws, the
					// buffered bytes stay in the stream until the next FIRST_CHUNK call clears
					// them.
					this.stream.Position = 0;
					this.stream.SetLength( 0 );
					MasterClass.LogDebug( "AddToLegit-ByteArray...Stream reset", this.category );
				}
			}
			catch ( Exception eX )
			{
				// Any exception from writing or submitting is logged with its full text and turned
				// into FAILURE instead of a WCF fault.
				MasterClass.LogError( "AddToLegit-ByteArray..." + eX, this.category );
				return ClientAccessResult.FAILURE;
			}
			return ClientAccessResult.SUCCESS;
		}

		/// <summary>
		/// WCF Operation AddToLegit-Props
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToLegit( Guid identifier, string subject, string body, List<ClientAttachment> attachments, bool streamBodyFinished )
		{
			// The body arrives as string pieces sent under one identifier. Subject and attachments
			// are used only from the call that sets streamBodyFinished, so values sent on earlier
			// calls are ignored.
			try
			{
				if ( this.bodies.ContainsKey( identifier ) )
				{
					MasterClass.LogDebug( "AddToLegit-Props... Identifier exists", this.category );
					// Appends in arrival order. For example, "Hello " and then "world" give "Hello
					// world". A null piece adds nothing, because string concatenation treats null
					// as empty.
					this.bodies[identifier] = this.bodies[identifier] + body;
				}
				else
				{
					MasterClass.LogDebug( "AddToLegit-Props... Identifier does not exists", this.category );
					this.bodies.Add( identifier, body );
				}

				if ( streamBodyFinished )
				{
					MasterClass.LogDebug( "AddToLegit-Props... Streaming body finished!", this.category );
					// Submits the full body gathered so far, including this call's piece, which
					// was appended just above.
					ClientAccessResult result = AddToLegit( subject, this.bodies[identifier], attachments );
					// Removed whether the submit succeeded or not, so a retry must start a new
					// sequence. If the submit throws, this line is skipped and the partial body
					// stays in the dictionary.
					this.bodies.Remove( identifier );
					MasterClass.LogDebug( "AddToLegit-Props... Identifier removed!", this.category );

					if ( result == ClientAccessResult.FAILURE )
					{
						return result;
					}
					else
					{
						MasterClass.LogDebug( "AddToLegit-Props... Added to legit!", this.category );
					}
				}

				// Calls that only append, with streamBodyFinished false, also return SUCCESS.
				return ClientAccessResult.SUCCESS;
			}
			catch ( Exception eX )
			{
				MasterClass.LogError( "AddToLegit-Props... FAILED - " + eX, this.category );
				return ClientAccessResult.FAILURE;
			}
		}

		/// <summary>
		/// The personal list operations come as single-address and list overloads, and each passes
		/// the caller's identity name. That name is how SharedService picks whose personal list to
		/// change.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToPersonalBlocklist( string blocklistedEmail )
		{
			return MasterClass.SharedService.AddToPersonalBlocklist( blocklistedEmail, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToPersonalBlocklist( List<string> blocklistedEmails )
		{
			return MasterClass.SharedService.AddToPersonalBlocklist( blocklistedEmails, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToPersonalWhitelist( string whitelistedEmail )
		{
			return MasterClass.SharedService.AddToPersonalWhitelist( whitelistedEmail, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToPersonalWhitelist( List<string> whitelistedEmails )
		{
			return MasterClass.SharedService.AddToPersonalWhitelist( whitelistedEmails, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		/// <summary>
		/// Same chunk protocol as the byte overload of AddToLegit, and it writes into the same
		/// stream field. A FIRST_CHUNK call to either operation discards bytes buffered by the
		/// other.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToSpam( byte[] chunk, ClientAccessChunkStat status )
		{
			MasterClass.LogDebug( "AddToSpam-ByteArray...", this.category );

			try
			{
				if ( status == ClientAccessChunkStat.FIRST_CHUNK )
				{
					this.stream.Position = 0;
					this.stream.SetLength( 0 );
					MasterClass.LogDebug( "AddToSpam-ByteArray...Stream reset", this.category );
				}
				if ( chunk != null )
				{
					this.stream.Write( chunk, 0, chunk.Length );
					MasterClass.LogDebug( String.Format( "AddToSpam-ByteArray...Chunk written. Total length is {0}", this.stream.Length ), this.category );
				}
				if ( status == ClientAccessChunkStat.LAST_CHUNK )
				{
					MasterClass.LogDebug( "AddToSpam-ByteArray...Finished writing stream", this.category );
					this.stream.Flush( );
					MasterClass.LogDebug( "AddToSpam-ByteArray...Flushed stream", this.category );
					// Submits the whole buffer as spam for the calling user. As with AddToLegit,
					// the return value is not checked.
					MasterClass.SharedService.AddToSpam( this.stream.ToArray( ), ServiceSecurityContext.Current.PrimaryIdentity.Name );
					MasterClass.LogDebug( "AddToSpam-ByteArray...Stream passed to Bayesian", this.category );
					this.stream.Position = 0;
					this.stream.SetLength( 0 );
					MasterClass.LogDebug( "AddToSpam-ByteArray...Stream reset", this.category );
				}
			}
			catch(Exception eX)
			{
				MasterClass.LogError( "AddToSpam-ByteArray..." + eX, this.category );
				return ClientAccessResult.FAILURE;
			}

			return ClientAccessResult.SUCCESS;
		}

		/// <summary>
		/// WCF Operation AddToSpam-Props
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToSpam( Guid identifier, string subject, string body, List<ClientAttachment> attachments, bool streamBodyFinished )
		{
			// Same accumulation as the Props overload of AddToLegit, and both use the one bodies
			// dictionary. An identifier started through one operation and finished through the
			// other is submitted by whichever operation receives streamBodyFinished.
			try
			{
				if ( this.bodies.ContainsKey( identifier ) )
				{
					MasterClass.LogDebug( "AddToSpam-Props... Identifier exists", this.category );
					this.bodies[identifier] = this.bodies[identifier] + body;
				}
				else
				{
					MasterClass.LogDebug( "AddToSpam-Props... Identifier does not exists", this.category );
					this.bodies.Add( identifier, body );
				}

				if ( streamBodyFinished )
				{
					MasterClass.LogDebug( "AddToSpam-Props... Streaming body finished!", this.category );
					// Goes through the private three-argument overload, which adds the caller's
					// identity name before calling SharedService.
					ClientAccessResult result = AddToSpam( subject, this.bodies[identifier], attachments );
					this.bodies.Remove( identifier );
					MasterClass.LogDebug( "AddToSpam-Props... Identifier removed!", this.category );

					if ( result == ClientAccessResult.FAILURE )
					{
						return result;
					}
					else
					{
						MasterClass.LogDebug( "AddToSpam-Props... Added to spam!", this.category );
					}
				}

				return ClientAccessResult.SUCCESS;
			}
			catch ( Exception eX )
			{
				MasterClass.LogError( "AddToSpam-Props... FAILED - " + eX, this.category );
				return ClientAccessResult.FAILURE;
			}
		}

		/// <summary>
		/// Takes no caller identity, so the answer does not depend on who asks.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public String GetBuildVersion( )
		{
			return MasterClass.SharedService.GetBuildVersion( );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public bool HandShake( )
		{
			// An empty ApplicationName is taken to mean .NET Remoting has not yet been configured
			// in this AppDomain. In that case it is configured from the AppDomain's configuration
			// file before SharedService is contacted. The false argument is the ensureSecurity
			// flag of RemotingConfiguration.Configure.
			if ( String.IsNullOrEmpty( System.Runtime.Remoting.RemotingConfiguration.ApplicationName ) )
			{
				System.Runtime.Remoting.RemotingConfiguration.Configure( AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false );
			}
			return MasterClass.SharedService.HandShake( );
		}

		/// <summary>
		/// The remove operations mirror the add operations, with single and list overloads, each
		/// tied to the caller's identity name.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult DelFromPersonalWhitelist( string whitelistedEmail )
		{
			return MasterClass.SharedService.DelFromPersonalWhitelist( whitelistedEmail, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult DelFromPersonalWhitelist( List<string> whitelistedEmails )
		{
			return MasterClass.SharedService.DelFromPersonalWhitelist( whitelistedEmails, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult DelFromPersonalBlocklist( string blocklistedEmail )
		{
			return MasterClass.SharedService.DelFromPersonalBlocklist( blocklistedEmail, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult DelFromPersonalBlocklist( List<string> blocklistedEmails )
		{
			return MasterClass.SharedService.DelFromPersonalBlocklist( blocklistedEmails, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		/// <summary>
		/// Unlike most operations here, no identity name is passed. SharedService receives only the
		/// data object.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult SaveEnvironmentData( EnvironmentData data )
		{
			return MasterClass.SharedService.SaveEnvironmentData( data );
		}

		/// <summary>
		/// Settings are requested for the calling user by identity name, so different callers may
		/// receive different settings.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public OutlookPluginConfigurationSettings GetConfigurationSettings( )
		{
			return MasterClass.SharedService.GetConfigurationSettings( ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		/// <summary>
		/// Passes SharedService's value straight back, with no caller identity.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public Int32 GetContextValue( )
		{
			return MasterClass.SharedService.GetContextValue( );
		}

		#endregion

		#region private methods

		/// <summary>
		/// Helper for the Props overload of AddToSpam. It is called only once a body is complete
		/// and adds the caller's identity name.
		/// </summary>
		private ClientAccessResult AddToSpam( String subject, String body, List<ClientAttachment> attachments )
		{
			return MasterClass.SharedService.AddToSpam( subject, body, attachments, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		/// <summary>
		/// Helper for the Props overload of AddToLegit, the counterpart of the helper above.
		/// </summary>
		private ClientAccessResult AddToLegit( String subject, String body, List<ClientAttachment> attachments )
		{
			return MasterClass.SharedService.AddToLegit( subject, body, attachments, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		#endregion
	}

	/// <summary>
	/// Has the same attributes, fields and operation bodies as FormsClientAccessServiceHttps. A
	/// change to the behaviour of one class does not carry over to the other unless it is made in
	/// both.
	/// </summary>
	[AspNetCompatibilityRequirements( RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed )]
	[ServiceBehavior( AddressFilterMode = AddressFilterMode.Any )]
	public class FormsClientAccessService : IClientAccessService
	{
		/// <summary>
		/// Log category for this class, with the same value as in the HTTPS class, so both write
		/// under one category.
		/// </summary>
		private string category = "ClientAccessService";
		/// <summary>
		/// Per-instance partial bodies keyed by identifier. This state is separate from the HTTPS
		/// class's dictionary, so a sequence must finish on the same instance it started on.
		/// </summary>
		private Dictionary<Guid, string> bodies = new Dictionary<Guid, string>( );
		/// <summary>
		/// Chunk buffer shared by this class's AddToLegit and AddToSpam byte overloads.
		/// </summary>
		private System.IO.MemoryStream stream = new System.IO.MemoryStream( );

		#region WCF Operations

		/// <summary>
		/// Caller identity is taken from the current WCF security context at call time. A call with
		/// no security context fails here with an exception.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToGlobalBlocklist( string blocklistedEmail )
		{
			return MasterClass.SharedService.AddToGlobalBlocklist( blocklistedEmail, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToGlobalWhitelist( string whitelistedEmail )
		{
			return MasterClass.SharedService.AddToGlobalWhitelist( whitelistedEmail, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		/// <summary>
		/// Chunked upload for legitimate mail. The bytes are handed on once, when the LAST_CHUNK
		/// call arrives.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToLegit( byte[] chunk, ClientAccessChunkStat status )
		{
			MasterClass.LogDebug( "AddToLegit-ByteArray...", this.category );

			try
			{
				// A FIRST_CHUNK call empties the buffer, including any bytes left by an upload
				// that never reached LAST_CHUNK.
				if ( status == ClientAccessChunkStat.FIRST_CHUNK )
				{
					this.stream.Position = 0;
					this.stream.SetLength( 0 );
					MasterClass.LogDebug( "AddToLegit-ByteArray...Stream reset", this.category );
				}
				if ( chunk != null )
				{
					this.stream.Write( chunk, 0, chunk.Length );
					MasterClass.LogDebug( String.Format( "AddToLegit-ByteArray...Chunk written. Total length is {0}", this.stream.Length ), this.category );
				}
				// The final chunk is written before this check, so it is included in the submitted
				// bytes.
				if ( status == ClientAccessChunkStat.LAST_CHUNK )
				{
					MasterClass.LogDebug( "AddToLegit-ByteArray...Finished writing stream", this.category );
					MasterClass.SharedService.AddToLegit( this.stream.ToArray(), ServiceSecurityContext.Current.PrimaryIdentity.Name );
					MasterClass.LogDebug( "AddToLegit-ByteArray...Stream passed to Bayesian", this.category );
					this.stream.Position = 0;
					this.stream.SetLength( 0 );
					MasterClass.LogDebug( "AddToLegit-ByteArray...Stream reset", this.category );
				}
			}
			catch ( Exception eX )
			{
				// Exceptions are logged and reported as FAILURE, so WCF clients see a result value
				// rather than a fault.
				MasterClass.LogError( "AddToLegit-ByteArray..." + eX, this.category );
				return ClientAccessResult.FAILURE;
			}
			return ClientAccessResult.SUCCESS;
		}

		/// <summary>
		/// WCF Operation AddToLegit-Props
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToLegit( Guid identifier, string subject, string body, List<ClientAttachment> attachments, bool streamBodyFinished )
		{
			// Accumulates the body text under the given identifier and submits it on the call
			// where streamBodyFinished is true.
			try
			{
				if ( this.bodies.ContainsKey( identifier ) )
				{
					MasterClass.LogDebug( "AddToLegit-Props... Identifier exists", this.category );
					// Each call's piece is added to the end of the text already stored for that
					// identifier.
					this.bodies[identifier] = this.bodies[identifier] + body;
				}
				else
				{
					MasterClass.LogDebug( "AddToLegit-Props... Identifier does not exists", this.category );
					this.bodies.Add( identifier, body );
				}

				if ( streamBodyFinished )
				{
					MasterClass.LogDebug( "AddToLegit-Props... Streaming body finished!", this.category );
					// Subject and attachments come only from this final call.
					ClientAccessResult result = AddToLegit( subject, this.bodies[identifier], attachments );
					this.bodies.Remove( identifier );
					MasterClass.LogDebug( "AddToLegit-Props... Identifier removed!", this.category );

					if ( result == ClientAccessResult.FAILURE )
					{
						return result;
					}
					else
					{
						MasterClass.LogDebug( "AddToLegit-Props... Added to legit!", this.category );
					}
				}

				return ClientAccessResult.SUCCESS;
			}
			catch ( Exception eX )
			{
				MasterClass.LogError( "AddToLegit-Props... FAILED - " + eX, this.category );
				return ClientAccessResult.FAILURE;
			}
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToPersonalBlocklist( string blocklistedEmail )
		{
			return MasterClass.SharedService.AddToPersonalBlocklist( blocklistedEmail, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToPersonalBlocklist( List<string> blocklistedEmails )
		{
			return MasterClass.SharedService.AddToPersonalBlocklist( blocklistedEmails, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToPersonalWhitelist( string whitelistedEmail )
		{
			return MasterClass.SharedService.AddToPersonalWhitelist( whitelistedEmail, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToPersonalWhitelist( List<string> whitelistedEmails )
		{
			return MasterClass.SharedService.AddToPersonalWhitelist( whitelistedEmails, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		/// <summary>
		/// Chunked spam upload that uses the same buffer as the AddToLegit byte overload.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToSpam( byte[] chunk, ClientAccessChunkStat status )
		{
			MasterClass.LogDebug( "AddToSpam-ByteArray...", this.category );

			try
			{
				// Resetting Position and length together means the new upload starts from an empty
				// buffer.
				if ( status == ClientAccessChunkStat.FIRST_CHUNK )
				{
					this.stream.Position = 0;
					this.stream.SetLength( 0 );
					MasterClass.LogDebug( "AddToSpam-ByteArray...Stream reset", this.category );
				}
				if ( chunk != null )
				{
					this.stream.Write( chunk, 0, chunk.Length );
					MasterClass.LogDebug( String.Format( "AddToSpam-ByteArray...Chunk written. Total length is {0}", this.stream.Length ), this.category );
				}
				if ( status == ClientAccessChunkStat.LAST_CHUNK )
				{
					MasterClass.LogDebug( "AddToSpam-ByteArray...Finished writing stream", this.category );
					this.stream.Flush( );
					MasterClass.LogDebug( "AddToSpam-ByteArray...Flushed stream", this.category );
					// The assembled bytes go to SharedService together with the caller's identity
					// name. The stream is cleared only if this call returns normally.
					MasterClass.SharedService.AddToSpam( this.stream.ToArray( ), ServiceSecurityContext.Current.PrimaryIdentity.Name );
					MasterClass.LogDebug( "AddToSpam-ByteArray...Stream passed to Bayesian", this.category );
					this.stream.Position = 0;
					this.stream.SetLength( 0 );
					MasterClass.LogDebug( "AddToSpam-ByteArray...Stream reset", this.category );
				}
			}
			catch ( Exception eX )
			{
				MasterClass.LogError( "AddToSpam-ByteArray..." + eX, this.category );
				return ClientAccessResult.FAILURE;
			}

			return ClientAccessResult.SUCCESS;
		}

		/// <summary>
		/// WCF Operation AddToSpam-Props
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult AddToSpam( Guid identifier, string subject, string body, List<ClientAttachment> attachments, bool streamBodyFinished )
		{
			// Mirrors the Props overload of AddToLegit, including removal of the identifier once
			// the body is complete.
			try
			{
				if ( this.bodies.ContainsKey( identifier ) )
				{
					MasterClass.LogDebug( "AddToSpam-Props... Identifier exists", this.category );
					// Pieces are joined in the order the calls arrive at this instance.
					this.bodies[identifier] = this.bodies[identifier] + body;
				}
				else
				{
					MasterClass.LogDebug( "AddToSpam-Props... Identifier does not exists", this.category );
					this.bodies.Add( identifier, body );
				}

				if ( streamBodyFinished )
				{
					MasterClass.LogDebug( "AddToSpam-Props... Streaming body finished!", this.category );
					// Submits the completed body through the private helper, which attaches the
					// caller's identity name.
					ClientAccessResult result = AddToSpam( subject, this.bodies[identifier], attachments );
					this.bodies.Remove( identifier );
					MasterClass.LogDebug( "AddToSpam-Props... Identifier removed!", this.category );

					if ( result == ClientAccessResult.FAILURE )
					{
						return result;
					}
					else
					{
						MasterClass.LogDebug( "AddToSpam-Props... Added to spam!", this.category );
					}
				}

				return ClientAccessResult.SUCCESS;
			}
			catch ( Exception eX )
			{
				MasterClass.LogError( "AddToSpam-Props... FAILED - " + eX, this.category );
				return ClientAccessResult.FAILURE;
			}
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public String GetBuildVersion( )
		{
			return MasterClass.SharedService.GetBuildVersion( );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public bool HandShake( )
		{
			// Remoting is configured at most once in practice, because ApplicationName is expected
			// to be non-empty after the first successful Configure.
			if ( String.IsNullOrEmpty( System.Runtime.Remoting.RemotingConfiguration.ApplicationName ) )
			{
				System.Runtime.Remoting.RemotingConfiguration.Configure( AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false );
			}
			return MasterClass.SharedService.HandShake( );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult DelFromPersonalWhitelist( string whitelistedEmail )
		{
			return MasterClass.SharedService.DelFromPersonalWhitelist( whitelistedEmail, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult DelFromPersonalWhitelist( List<string> whitelistedEmails )
		{
			return MasterClass.SharedService.DelFromPersonalWhitelist( whitelistedEmails, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult DelFromPersonalBlocklist( string blocklistedEmail )
		{
			return MasterClass.SharedService.DelFromPersonalBlocklist( blocklistedEmail, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult DelFromPersonalBlocklist( List<string> blocklistedEmails )
		{
			return MasterClass.SharedService.DelFromPersonalBlocklist( blocklistedEmails, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		/// <summary>
		/// Forwards the data object without any caller identity.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public ClientAccessResult SaveEnvironmentData( EnvironmentData data )
		{
			return MasterClass.SharedService.SaveEnvironmentData( data );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public OutlookPluginConfigurationSettings GetConfigurationSettings( )
		{
			return MasterClass.SharedService.GetConfigurationSettings( ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public Int32 GetContextValue( )
		{
			return MasterClass.SharedService.GetContextValue( );
		}

		#endregion

		#region private methods

		/// <summary>
		/// Adds the caller's identity name for a completed spam report.
		/// </summary>
		private ClientAccessResult AddToSpam( String subject, String body, List<ClientAttachment> attachments )
		{
			return MasterClass.SharedService.AddToSpam( subject, body, attachments, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		private ClientAccessResult AddToLegit( String subject, String body, List<ClientAttachment> attachments )
		{
			return MasterClass.SharedService.AddToLegit( subject, body, attachments, ServiceSecurityContext.Current.PrimaryIdentity.Name );
		}

		#endregion
	}
}
