/*
 * Keeps a static, process-wide list of the user's sessions (Event objects) in step with a remote
 * events API, and relays UI actions through static events. Add, update and remove first pass
 * VerifyBeforeChange, then map the local Event to an API event object and send it with the current
 * access token. They change m_EventsList and raise the matching event only when the server reports
 * success. GetEventsListFromOnlineAsync rebuilds the whole list from the server and downloads each
 * session's thumbnail into a per-user cache folder, which CleanupCache later prunes. Failures come
 * back as response objects with Success false rather than as exceptions.
 */
using Azure;
using SyviZa.Azure;
using SyviZa.Events;
using ZenneNo.Logger;
using ZenneNo.Shared.Data;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ZenneNo
{
	public class EventsHandler
	{
		public static event Action OnEventsListFetched;
		public static event Action<Event> OnEventAdded;
		public static event Action<Event> OnEventRemoved;
		public static event Action<Event> OnEventInfoClicked;
		public static event Action<Event> OnEventShare;
		public static event Action<Event> OnEventUpdated;
		public static event Action<Event> OnEventLessonDisplay;
		public static event Action OnEventLessonHide;
		public static event Action OnEventInviteDisplay;
		public static event Action OnEventInviteHide;
		public static event Action<string> OnEventRequestInviteeAddition;
		public static event Action OnLocalListUpdated;
		public static event Action<Tag> OnTagRemoved;
		public static event Action OnEventSyncRequested;
		public static event Action<int, int> OnParticipantsValuesSet;

		/// <summary>
		/// The single shared list behind EventsList. Callers get the live list, not a copy.
		/// </summary>
		static private List<Event> m_EventsList = new List<Event>();
		public static List<Event> EventsList { get => m_EventsList; }

		private static readonly Serilog.ILogger m_Logger = LauncherLoggerFactory.GetLogger<EventsHandler>();

		private static readonly EventsAPI m_EventsAPI;

		/// <summary>
		/// If the configured URL is not an absolute URI, the error is logged and m_EventsAPI stays
		/// null. Every API call below then throws inside its try block, and its catch returns that
		/// exception as a failed response.
		/// </summary>
		static EventsHandler()
		{
			var eventsAPIBaseUri = ConfigurationManager.AppSettings["DortetoPublicAPIURL"];

			if (Uri.IsWellFormedUriString(eventsAPIBaseUri, UriKind.Absolute))
			{
				m_EventsAPI = new EventsAPI(eventsAPIBaseUri);
			}
			else
			{
				m_Logger.Error("EventsHandler - PublicAPI URL is invalid");
			}

			m_AzureHandler = new AzureHandler(null);
		}

		public static async Task<SyviZa.Events.Data.EventResponse> AddEventAsync(Event eventToAdd)
		{
			try
			{
				// Returns false when there is no platform user or no profile folder.
				if (!VerifyBeforeChange())
				{
					return new SyviZa.Events.Data.EventResponse { 
						Success = false, 
						Message = "Couldn't find sessions list. Please email support." 
					};
				}

				// Uses the list's equality check on Event, so this is not the ID comparison that
				// UpdateEventAsync uses.
				if (m_EventsList.Contains(eventToAdd))
				{
					return new SyviZa.Events.Data.EventResponse { 
						Success = false, 
						Message = "Session already exists. Please email support." 
					};
				}

				var tagsToAdd = new List<string>();

				foreach (var tag in eventToAdd.Tags)
				{
					tagsToAdd.Add(tag.Text);
				}

				var participants = new List<SyviZa.Data.Account>(); 
				foreach (var participant in eventToAdd.Viewers)
				{
					participants.Add(new SyviZa.Data.Account	{ 
						Email = participant.EmailAddress 
					});
				}

				// Guid.Parse throws on an ID that is not a GUID, and the catch below turns that
				// into a failed response. Unlike the update, this mapping sends no Thumbnail.
				var eventToAdd2 = new SyviZa.Events.Data.Event
				{
					EventId = Guid.Parse(eventToAdd.ID),
					IsPublic = eventToAdd.IsPublic,
					Title = eventToAdd.Title,
					Description = eventToAdd.Description,
					StartDate = eventToAdd.StartDate,
					EndDate = eventToAdd.EndDate,
					ShareId = eventToAdd.ShareID,
					Categories = null,
					Tags = tagsToAdd.ToArray(),
					Host = eventToAdd.Host.EmailAddress,
					Participants = participants.ToArray()
				};
				var response = await m_EventsAPI.CreateEventAsync(eventToAdd2, Data.Instance.AccessToken);
				// The server result decides whether the local list changes. A null message gets a
				// generic text so the caller always has something to show.
				if (!response.Success)
				{					
					if(response.Message == null)
					{
						response.Message = "There was an error adding your session. Please refresh the page. If the problem persists, please email support.";
					}
					m_Logger.Error("AddEventAsync - " + response.Message);
					return response;
				}
				// Added only after the server accepted the session, so subscribers to OnEventAdded
				// see a stored session.
				m_EventsList.Add(eventToAdd);

				OnEventAdded?.Invoke(eventToAdd);
				return response;
			}
			catch (Exception e)
			{
				m_Logger.Error($"{nameof(AddEventAsync)} - Error adding session : {e}");
				return new SyviZa.Events.Data.EventResponse { 
					Success = false, 
					Message = e.Message 
				};
			}
		}

		public static async Task<SyviZa.Events.Data.EventResponse> UpdateEventAsync(Event eventToUpdate)
		{
			try
			{
				if (!VerifyBeforeChange())
				{
					return new SyviZa.Events.Data.EventResponse { 
						Success = false, 
						Message = "Couldn't find sessions list. Please email support." 
					};
				}

				// Matches on the string ID, so the caller may pass a new object that replaces the
				// cached one.
				var eventIndex = m_EventsList.FindIndex(x => x.ID == eventToUpdate.ID);
				if (eventIndex < 0)
				{
					return new SyviZa.Events.Data.EventResponse { 
						Success = false, 
						Message = "Couldn't find session. Please email support." 
					};
				}

				var tagsToAdd = new List<string>();

				foreach (var tag in eventToUpdate.Tags)
				{
					tagsToAdd.Add(tag.Text);
				}

				var participants = new List<SyviZa.Data.Account>();
				foreach (var participant in eventToUpdate.Viewers)
				{
					participants.Add(new SyviZa.Data.Account()
					{
						Email = participant.EmailAddress
					});
				}

				// Sends every editable field, including Thumbnail. Tags are sent as plain text and
				// viewers as accounts holding only their email address.
				var eventToUpdate2 = new SyviZa.Events.Data.Event
				{
					EventId = Guid.Parse(eventToUpdate.ID),
					IsPublic = eventToUpdate.IsPublic,
					Title = eventToUpdate.Title,
					Description = eventToUpdate.Description,
					Thumbnail = eventToUpdate.Thumbnail,
					StartDate = eventToUpdate.StartDate,
					EndDate = eventToUpdate.EndDate,
					ShareId = eventToUpdate.ShareID,
					Categories = null,
					Tags = tagsToAdd.ToArray(),
					Host = eventToUpdate.Host.EmailAddress,
					Participants = participants.ToArray()
				};
				var response = await m_EventsAPI.UpdateEventAsync(eventToUpdate2, Data.Instance.AccessToken);
				if (!response.Success)
				{					
					if(response.Message == null)
					{
						response.Message = "There was an error updating your session. Please refresh the page. If the problem persists, please email support.";
					}
					m_Logger.Error("UpdateEventAsync - " + response.Message);
					return response;
				}
				// Swaps in the caller's object at the same index, keeping the list order.
				m_EventsList[eventIndex] = eventToUpdate;

				OnEventUpdated?.Invoke(eventToUpdate);

				return response;
			}
			catch (Exception e)
			{
				m_Logger.Error($"{nameof(UpdateEventAsync)} - Error updating session : {e}");
				return new SyviZa.Events.Data.EventResponse { 
					Success = false, 
					Message = e.Message 
				};
			}
		}

		public static async Task<SyviZa.Events.Data.EventResponse> UpdateEventThumbnailAsync(string eventId, Uri thumbnailUri)
		{
			try
			{
				if (!VerifyBeforeChange())
				{
					return new SyviZa.Events.Data.EventResponse
					{
						Success = false,
						Message = "Couldn't find events list. Please email support."
					};
				}

				var updateEvent = m_EventsList.FirstOrDefault(x => x.ID == eventId);
				if (updateEvent == null)
				{
					return new SyviZa.Events.Data.EventResponse { 
						Success = false, 
						Message = "Couldn't find event. Please email support." 
					};
				}

				var participants = new List<SyviZa.Data.Account>();
				foreach (var participant in updateEvent.Viewers)
				{
					participants.Add(new SyviZa.Data.Account()
					{
						Email = participant.EmailAddress
					});
				}

				// A partial event: only the ID, share ID, new thumbnail and the current viewers
				// are set, and the rest of the fields keep their defaults.
				var eventToUpdate = new SyviZa.Events.Data.Event
				{
					EventId = Guid.Parse(eventId),
					ShareId = updateEvent.ShareID,
					Thumbnail = thumbnailUri,
					Participants = participants.ToArray()
				};
				
				var response = await m_EventsAPI.UpdateEventAsync(eventToUpdate, Data.Instance.AccessToken);
				if (!response.Success)
				{
					if (response.Message == null)
					{
						response.Message = "There was an error updating your event. Please refresh the page. If the problem persists, please email support.";
					}
					m_Logger.Error(nameof(UpdateEventThumbnailAsync) + " - " + response.Message);
					return response;
				}

				// Changes the cached event in place after server success. No event is raised, so
				// any UI refresh is up to the caller.
				updateEvent.Thumbnail = thumbnailUri;

				return response;
			}
			catch (Exception e)
			{
				m_Logger.Error($"{nameof(UpdateEventThumbnailAsync)} - {e}");
				return new SyviZa.Events.Data.EventResponse
				{
					Success = false,
					Message = e.Message
				};
			}
		}

		/// <summary>
		/// Asks the API for a thumbnail upload token for the given file name. It skips
		/// VerifyBeforeChange and only turns exceptions into a failed response.
		/// </summary>
		public static async Task<SyviZa.Events.Data.CreateThumbnailTokenResponse> CreateThumbnailTokenAsync(string eventId, string filename)
		{
			try
			{
				var fileDetails = new SyviZa.Events.Data.Thumbnail { FileName = filename };
				
				var response = await m_EventsAPI.CreateThumbnailSASTokenAsync(eventId, fileDetails, Data.Instance.AccessToken);

				return response;
			}
			catch (Exception e)
			{
				var message = $"ERROR generating sas for event {eventId}: {e}";
				var response = new SyviZa.Events.Data.CreateThumbnailTokenResponse
				{
					Success = false,
					Message = message
				};
				m_Logger.Error(nameof(CreateThumbnailTokenAsync) + " - " + message);
				return response;
			}
		}

		public static async Task<SyviZa.Events.Data.GenericEventResponse> RemoveEventAsync(Event eventToRemove)
		{
			try
			{
				// Membership is checked before VerifyBeforeChange, and the delete is sent by the
				// event's ID.
				if (!m_EventsList.Contains(eventToRemove))
				{
					return new SyviZa.Events.Data.GenericEventResponse { 
						Success = false, 
						Message = "Couldn't find session. Please email support." 
					};
				}

				if (!VerifyBeforeChange())
				{
					return new SyviZa.Events.Data.GenericEventResponse
					{
						Success = false,
						Message = "Couldn't find sessions list. Please email support."
                    };
				}

                var response = await m_EventsAPI.DeleteEventAsync(eventToRemove.ID, Data.Instance.AccessToken);
				if (!response.Success)
				{					
					if(response.Message == null)
					{
						response.Message = "There was an error deleting your session. Please refresh the page. If the problem persists, please email support.";
					}
					m_Logger.Error("RemoveEventAsync - " + response.Message);
					return response;
				}
				// Removed locally only after the server confirmed the delete.
				m_EventsList.Remove(eventToRemove);

				OnEventRemoved?.Invoke(eventToRemove);

				return response;
			}
			catch (Exception e)
			{
				m_Logger.Error($"{nameof(RemoveEventAsync)} - Error removing an event : {e}");
				return new SyviZa.Events.Data.GenericEventResponse { 
					Success = false, 
					Message = e.Message 
				};
			}
		}

		/// <summary>
		/// Raises OnEventInfoClicked only for sessions in the cached list, and silently ignores
		/// others.
		/// </summary>
		public static void EditEvent(Event eventToEdit)
		{
			if (!m_EventsList.Contains(eventToEdit))
			{
				return;
			}

			OnEventInfoClicked?.Invoke(eventToEdit);

			return;
		}

		/// <summary>
		/// This method and the ones below only relay UI actions through the static events, without
		/// touching the list or the API.
		/// </summary>
		public static void ShareEvent(Event eventToShare)
		{
			OnEventShare?.Invoke(eventToShare);

			return;
		}

		public static void DisplayLessonInfoOverlay(Event eventOfLessonToDisplay)
		{
			OnEventLessonDisplay?.Invoke(eventOfLessonToDisplay);
		}

		public static void HideLessonInfoOverlay()
		{
			OnEventLessonHide?.Invoke();
		}

		public static void DisplayInviteOverlay()
		{
			OnEventInviteDisplay?.Invoke();
		}

		public static void HideInviteOverlay()
		{
			OnEventInviteHide?.Invoke();
		}

		public static void RequestInviteeAddition(string emails)
		{
			OnEventRequestInviteeAddition?.Invoke(emails);
		}

		public static void EventSyncRequested()
		{
			OnEventSyncRequested?.Invoke();
		}

		public static void ParticipantsValuesUpdated(int current, int max)
		{
			OnParticipantsValuesSet?.Invoke(current, max);
		}

		/// <summary>
		/// Result is the profile folder plus "/thumbnails", created if absent. It returns null with
		/// success false when there is no profile folder.
		/// </summary>
		public static string GetOrCreateThumbnailCacheDirectory(out bool success)
		{
			var profilePath = GetOrCreateProfilePath(out var success2);
			if (!success2)
			{
				success = false;
				return null;
			}

			var path = profilePath + "/thumbnails";

			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			success = true;
			return path;
		}

		public static void CleanupCache()
		{
			var path = GetOrCreateThumbnailCacheDirectory(out var success);
			if (!success)
			{
				return;
			}

			// Deferred query, so it is evaluated again for each file below against the current
			// list.
			var eventsWithThumbnail = m_EventsList.Where(x => x.Thumbnail != null);
			var allThumbnails = Directory.GetFiles(path);
			foreach (var thumbnail in allThumbnails)
			{
				// A file is kept only if some session's Thumbnail URI ends in the same file name.
				// For example, a URI ending "/thumbnails/abc.png" keeps the cached "abc.png". With
				// an empty list, every file is deleted.
				var thumbnailReferenced = eventsWithThumbnail.FirstOrDefault(x => Path.GetFileName(x.Thumbnail.LocalPath) == Path.GetFileName(thumbnail));
				if (thumbnailReferenced == null)
				{
					File.Delete(thumbnail);
				}
			}
		}

		public static async Task<SyviZa.Events.Data.GetEventsResponse> GetEventsListFromOnlineAsync()
		{
			try
			{
				if (!VerifyBeforeChange())
				{
					return new SyviZa.Events.Data.GetEventsResponse { 
						Success = false, 
						Message = "Couldn't find sessions list. Please email support."
					};
				}

				var thumbnailsDownloadDirectory = GetOrCreateThumbnailCacheDirectory(out var success);
				if (!success)
				{
					var response = new SyviZa.Events.Data.GetEventsResponse
					{
						Success = false,
						Message = $"{nameof(GetEventsListFromOnlineAsync)} - Could not get or create thumbnail cache directory."
					};
					m_Logger.Error(response.Message);
					return response;
				}

				// Asks for all sessions sorted ascending, with no category or tag filter.
				var eventsQuery = new SyviZa.Events.Data.GetEventsQueries()
				{
					Categories = null,
					Tags = null,
					SortBy = "ascending"
				};
				var response2 = await m_EventsAPI.GetEventsAsync(eventsQuery, Data.Instance.AccessToken);

                if (!response2.Success)
				{	
					if(response2.Message == null)
					{
						response2.Message = "There was an error loading your sessions. Please refresh the page. If the problem persists, please email support.";
					}
                    m_Logger.Error("GetEventsListFromOnlineAsync - " + response2.Message);
					return response2;
				}

                // Cleared only after a successful response, so a failed fetch keeps the previous
                // list. Each entry's Value is mapped to a new local Event.
                m_EventsList.Clear();

				foreach (var dortetoEvent in response2.Data)
				{
					var ev = new Event(null)
					{
						ID = dortetoEvent.Value.EventId.ToString(),
						IsPublic = dortetoEvent.Value.IsPublic,
						Title = dortetoEvent.Value.Title,
						Description = dortetoEvent.Value.Description,
						Thumbnail = dortetoEvent.Value.Thumbnail,
						StartDate = dortetoEvent.Value.StartDate,
						EndDate = dortetoEvent.Value.EndDate,
						ShareID = dortetoEvent.Value.ShareId
					};
					ev.Tags = new List<Tag>();
					foreach (var tag in dortetoEvent.Value.Tags)
					{
						var t = new Tag
						{
							Text = tag
						};
						ev.Tags.Add(t);
					}
					ev.Host = new Participant(dortetoEvent.Value.Host);
					ev.Viewers = new List<Participant>();

					foreach (var participant in dortetoEvent.Value.Participants)
					{
						ev.Viewers.Add(new Participant(participant));
					}
					// Co-hosts are added to Viewers alongside participants, so the local model
					// does not tell them apart.
					foreach (var cohost in dortetoEvent.Value.CoHosts)
					{
						ev.Viewers.Add(new Participant(cohost));
					}


					// Thumbnails are downloaded one at a time and awaited before each session is
					// added. That way, when OnEventsListFetched fires, every available
					// ThumbnailBytes is already set.
					if (dortetoEvent.Value.Thumbnail != null && dortetoEvent.Value.Token != null)
					{
						await DownloadThumbnail(ev, dortetoEvent.Value.Token, dortetoEvent.Value.Thumbnail, thumbnailsDownloadDirectory);
					}

					m_EventsList.Add(ev);
				}

				OnEventsListFetched?.Invoke();

				return response2;
			}
			catch (Exception e)
			{
				m_Logger.Error($"{nameof(GetEventsListFromOnlineAsync)} - Error getting sessions list : {e}");
				return new SyviZa.Events.Data.GetEventsResponse { 
					Success = false, 
					Message = e.Message 
				};
			}
		}

		/// <summary>
		/// Raises OnTagRemoved only when VerifyBeforeChange passes, and leaves the list unchanged.
		/// </summary>
		public static void RemoveTag(Tag tagToRemove)
		{
			if (!VerifyBeforeChange())
			{
				return;
			}

			OnTagRemoved?.Invoke(tagToRemove);
		}

		/// <summary>
		/// Builds CommonApplicationData + "/Dorteto/" + the user id and creates it on first use.
		/// Returns null with success false when no platform user is set.
		/// </summary>
		public static string GetOrCreateProfilePath(out bool success)
		{
			if (Data.Instance.PlatformUser == null)
			{
				success = false;
				return null;
			}

			var userId = Data.Instance.PlatformUser.id;

			var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
				+ "/Dorteto/" + userId;

			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			success = true;
			return path;
		}

		/// <summary>
		/// Gate for every change. It replaces a null list with an empty one, requires a platform
		/// user, and creates the profile folder as a side effect. An exception, such as a failing
		/// folder creation, is logged and reported as false.
		/// </summary>
		private static bool VerifyBeforeChange()
		{
			try
			{
				if (m_EventsList == null)
				{
					m_EventsList = new List<Event>();
				}

				if (Data.Instance.PlatformUser == null)
				{
					return false;
				}

				var saveDirectoryFound = false;
				GetOrCreateProfilePath(out saveDirectoryFound);

				if (!saveDirectoryFound)
				{
					return false;
				}

				return true;
			}
			catch (Exception e)
			{
				m_Logger.Error($"{nameof(VerifyBeforeChange)} - Error verifying before applying any change : {e}");
				return false;
			}
		}

		/// <summary>
		/// Downloads thumbnail and sets it in given event
		/// </summary>
		/// <param name="ev">Event to set thumbnail in</param>
		/// <param name="azureFileToken">Authentication for reading blob</param>
		/// <param name="thumbnail">Path of file in blob</param>
		/// <param name="thumbnailsDownloadDirectory">Directory to save temporarily downloaded file</param>
		private static async Task DownloadThumbnail(Event ev, AzureFileToken azureFileToken, Uri thumbnail, string thumbnailsDownloadDirectory)
		{
			try
			{
				// The cache key is the last segment of the thumbnail URI. A file already in the
				// cache is read back without downloading.
				var localFileName = Path.GetFileName(thumbnail.LocalPath);
				var cacheFilePath = $"{thumbnailsDownloadDirectory}/{localFileName}";

				if (!File.Exists(cacheFilePath))
				{
					var blobStoragePath = "thumbnails/" + localFileName;
					// The blob is read from "thumbnails/" plus that file name, using the token's
					// base URL and SAS token.
					var downloadResponse = await m_AzureHandler.DownloadFile(azureFileToken.BaseUrl, azureFileToken.SasToken, blobStoragePath, localFileName: localFileName);

					// On a failed download ThumbnailBytes stays unset and the session is still
					// listed.
					if (!downloadResponse.Success)
					{
						return;
					}

					// Moves the file from the temporary folder into the cache. File.Move throws if
					// the target exists, and the catch below logs that.
					var pathTempFile = Path.GetTempPath() + "/" + localFileName;
					var pathActualFile = thumbnailsDownloadDirectory + "/" + localFileName;
					File.Move(pathTempFile, pathActualFile);
				}

				var thumbnailBytes = File.ReadAllBytes(cacheFilePath);

				ev.ThumbnailBytes = thumbnailBytes;
			}
			catch (Exception e)
			{
				// Exceptions are swallowed so one bad thumbnail does not abort the whole list
				// fetch.
				m_Logger.Error($"{nameof(DownloadThumbnail)} - Error downloading event thumbnail: {e}");
			}
		}

		/// <summary>
		/// Created once in the static constructor with a null argument and shared by every
		/// download.
		/// </summary>
		private static AzureHandler m_AzureHandler;

		/// <summary>
		/// A missing licence, missing Policies or a missing Events policy count as limited.
		/// </summary>
		private static bool NoLimitOnUsersInSession()
		{
			if (Data.Instance.LicenceInfo?.Policies?.Events == null)
			{
				m_Logger.Error($"{nameof(NoLimitOnUsersInSession)} - Events object in LicenceInfo->Policies is null");
				return false;
			}

			// Unlimited only when MaxParticipants equals CosmosConstants.NoLimitValue.
			return Data.Instance.LicenceInfo.Policies.Events.MaxParticipants == CosmosConstants.NoLimitValue;
		}
		/// <summary>
		/// Exposes the same participant-limit check as a property, evaluated again on each read.
		/// </summary>
		public static bool NoLimitLessonUpload { get => NoLimitOnUsersInSession(); }
	}

	/// <summary>
	/// Holds only an email address.
	/// </summary>
	public class EventUnauthorisedParticipant
	{
		public EventUnauthorisedParticipant(string emailAddress)
		{
			EmailAddress = emailAddress;
		}

		public string EmailAddress { get; set; }
	}
}
