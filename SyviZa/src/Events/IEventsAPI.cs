/*
 * Contract for event operations: create, fetch one, list, delete, update and obtain a thumbnail
 * SAS token. Each comes in a blocking and a Task-based form that takes the caller's web token.
 * Create and update share EventResponse, and the id parameter is spelled eventId for fetching but
 * eventID elsewhere.
 */
using System.Threading.Tasks;
using SyviZa.Events.Data;

namespace SyviZa.Events {
    internal interface IEventsAPI {
        EventResponse CreateEvent(Event eventToCreate, string webToken);
        GetEventResponse GetEvent(string eventId, string webToken);
        GetEventsResponse GetEvents(GetEventsQueries queries, string webToken);
        GenericEventResponse DeleteEvent(string eventID, string webToken);
        EventResponse UpdateEvent(Event eventToUpdate, string webToken);
        /// <summary>
        /// Takes the event id and a Thumbnail file name, and returns an AzureFileToken inside the
        /// response envelope.
        /// </summary>
        CreateThumbnailTokenResponse CreateThumbnailSASToken(string eventID, Thumbnail data, string webToken);
        Task<EventResponse> CreateEventAsync(Event eventToCreate, string webToken);
        Task<GetEventResponse> GetEventAsync(string eventId, string webToken);
        Task<GetEventsResponse> GetEventsAsync(GetEventsQueries queries, string webToken);
        Task<GenericEventResponse> DeleteEventAsync(string eventID, string webToken);
        Task<EventResponse> UpdateEventAsync(Event eventToUpdate, string webToken);
        Task<CreateThumbnailTokenResponse> CreateThumbnailSASTokenAsync(string eventID, Thumbnail data, string webToken);
    }
}
