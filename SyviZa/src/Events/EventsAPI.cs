/*
 * Client for the event endpoints: each public method pairs a resource path with one WebRequests
 * verb call and returns whatever envelope the reply's JSON deserializes into. Single events live
 * at base/event/{id} and the listing at base/events plus a query string. Creation posts to
 * base/event, and thumbnail tokens post to base/event/{id}/thumbnail. Every async method builds
 * the same URL as its sync twin and awaits the async verb. The caller's web token is passed
 * through to WebRequests, which adds the Authorization header only when the token is not blank.
 */
using SyviZa.Events.Data;
using System;
using System.Threading.Tasks;

namespace SyviZa.Events
{
    public class EventsAPI : BaseAPI, IEventsAPI
    {
        public EventsAPI(string publicAPIBaseURL)
            : base(publicAPIBaseURL) { }

        public EventResponse CreateEvent(Event eventToCreate, string webToken)
        {
            return m_WebRequests.Post<Event, EventResponse>(GenerateWebRequestURL("event"), eventToCreate, webToken);
        }

        public GetEventResponse GetEvent(string eventId, string webToken)
        {
            return m_WebRequests.Get<GetEventResponse>(GenerateCustomURL("event", eventId), webToken);
        }

        public GetEventsResponse GetEvents(GetEventsQueries queries, string webToken)
        {
            // GenerateQueryString starts with "?", and GenerateCustomURLWithQueries appends it
            // with no slash, giving base/events?... as the request URL.
            return m_WebRequests.Get<GetEventsResponse>(GenerateCustomURLWithQueries("events", GenerateQueryString(queries)), webToken);
        }

        public GenericEventResponse DeleteEvent(string eventID, string webToken)
        {
            return m_WebRequests.Delete<GenericEventResponse>(GenerateCustomURL("event", eventID), webToken);
        }

        public EventResponse UpdateEvent(Event eventToUpdate, string webToken)
        {
            // The path id comes from the body's own EventId, so the Event must carry the id of the
            // event to change; the whole Event is also sent as the PATCH body.
            return m_WebRequests.Patch<Event, EventResponse>(GenerateCustomURL("event", eventToUpdate.EventId.ToString()), eventToUpdate, webToken);
        }

        public CreateThumbnailTokenResponse CreateThumbnailSASToken(string eventID, Thumbnail data, string webToken)
        {
            return m_WebRequests.Post<Thumbnail, CreateThumbnailTokenResponse>(GenerateThumbnailURL("event", eventID), data, webToken);
        }

        /// ---- ASYNC ---- ///

        public async Task<EventResponse> CreateEventAsync(Event eventToCreate, string webToken)
        {
            return await m_WebRequests.PostAsync<Event, EventResponse>(GenerateWebRequestURL("event"), eventToCreate, webToken);
        }

        public async Task<GetEventResponse> GetEventAsync(string eventId, string webToken)
        {
            return await m_WebRequests.GetAsync<GetEventResponse>(GenerateCustomURL("event", eventId), webToken);
        }

        public async Task<GetEventsResponse> GetEventsAsync(GetEventsQueries queries, string webToken)
        {
            return await m_WebRequests.GetAsync<GetEventsResponse>(GenerateCustomURLWithQueries("events", GenerateQueryString(queries)), webToken);
        }

        public async Task<GenericEventResponse> DeleteEventAsync(string eventID, string webToken)
        {
            return await m_WebRequests.DeleteAsync<GenericEventResponse>(GenerateCustomURL("event", eventID), webToken);
        }

        public async Task<EventResponse> UpdateEventAsync(Event eventToUpdate, string webToken)
        {
            return await m_WebRequests.PatchAsync<Event, EventResponse>(GenerateCustomURL("event", eventToUpdate.EventId.ToString()), eventToUpdate, webToken);
        }

        public async Task<CreateThumbnailTokenResponse> CreateThumbnailSASTokenAsync(string eventID, Thumbnail data, string webToken)
        {
            return await m_WebRequests.PostAsync<Thumbnail, CreateThumbnailTokenResponse>(GenerateThumbnailURL("event", eventID), data, webToken);
        }

        /// <summary>
        /// Builds "?" and then the optional categories, tags and fromDate pairs, each ending in
        /// "&amp;". It always ends with sortBy, so no trailing "&amp;" remains. Arrays are
        /// comma-joined and values are appended as given. Example: Categories {"a","b"}, Tags null,
        /// FromDate "" and SortBy "date" give "?categories=a,b&amp;sortBy=date"; a null SortBy
        /// leaves "sortBy=" with an empty value.
        /// </summary>
        private string GenerateQueryString(GetEventsQueries queries)
        {
            string queriesToReturn = "?";
            // Null and empty arrays are treated alike: the parameter is left out rather than sent
            // empty.
            if (queries.Categories != null && queries.Categories.Length > 0)
            {
                queriesToReturn += "categories=" + string.Join(",", queries.Categories) + "&";
            }

            if (queries.Tags != null && queries.Tags.Length > 0)
            {
                queriesToReturn += "tags=" + string.Join(",", queries.Tags) + "&";
            }

            // A whitespace-only date counts as absent, the same as null or empty.
            if (!string.IsNullOrWhiteSpace(queries.FromDate))
            {
                queriesToReturn += "fromDate=" + queries.FromDate + "&";
            }

            queriesToReturn += "sortBy=" + queries.SortBy;

            return queriesToReturn;
        }

        private string GenerateCustomURL(string endpointName, string eventId)
        {
            return GenerateWebRequestURL(endpointName) + "/" + eventId;
        }

        private string GenerateThumbnailURL(string endpointName, string eventId)
        {
            return GenerateWebRequestURL(endpointName) + "/" + eventId + "/thumbnail";
        }

        private string GenerateCustomURLWithQueries(string endpointName, string queries)
        {
            return GenerateWebRequestURL(endpointName) + queries;
        }
    }
}
