/*
 * Models a holiday request as a SQLite row and as a JSON resource of the "vacations" endpoint,
 * with the requesting user, the decider, an optional cancellation and a list of period elements.
 * Start, End and Title are derived from the periods on each read. Status text is mapped through
 * HolidayRequestStateHelper. Paging fields and TotalDays are not stored. CreateNewRequest builds a
 * fresh local request marked for insertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Holidays
{
  
  [Table("holiday_requests")]
  [Endpoint("vacations")]
  [Name("Urlaubsantrag")]
  public class HolidayRequest : ISynchronizable, IPaginable
  {
   
    [PrimaryKey, AutoIncrement] 
    [JsonIgnore] 
    public int? Id { get; set; }
    
    [JsonProperty("id")]
    public int ExternalId { get; set; }
    
    [JsonProperty("submitted_at")]
    public DateTime SubmittedAt
    {
      get
      { 
        return _submittedAt;
      }
      set
      {
        _submittedAt= value.Kind==DateTimeKind.Utc ? value.ToLocalTime():value;
      }
    }
    
    

    [ForeignKey(typeof(User))]
    public string UserId { get; set; }

    /// <summary>
    /// UserId and DeciderId both point at User, so each relation names its own key column.
    /// </summary>
    [ManyToOne("UserId")]
    [JsonProperty("employee")]
    public User User { get; set; }

    [ForeignKey(typeof(User))]
    [JsonIgnore]
    public string DeciderId { get; set; }
    
    [ManyToOne("DeciderId")]
    [JsonProperty("decided_by")]
    public User Decider { get; set; }
    
    [JsonProperty("decider_note")]
    public string DeciderNote { get; set; }
    
    [JsonProperty("creation_date")]
    [JsonConverter(typeof(JsonDateTimeConverter))]
    public DateTime CreationDate
    {
      get
      {
        return _creationDate;
      }
      set
      {
        _creationDate= value.Kind==DateTimeKind.Utc? value.ToLocalTime():value;
      }
    }

    [JsonIgnore]
    public HolidayRequestState RequestState { get; set; }
    
    
    /// <summary>
    /// The cancellation is linked from this side through CancellationId, while HolidayCancellation
    /// keeps its own RequestId back to a request.
    /// </summary>
    [ForeignKey(typeof(HolidayCancellation))]
    public int? CancellationId { get; set; }
    
    [OneToOne]
    [JsonProperty("cancellation")]
    public HolidayCancellation Cancellation { get; set; }

    [OneToMany]
    [JsonProperty("periods")]
    public List<HolidayKindElement> KindElements { get; set; }

    [JsonIgnore] public bool PdfUploaded { get; set; }

    [SQLite.Ignore]
    public DateTime Start
    {
      get
      {
        DateTime t = DateTime.MinValue;

        if (KindElements == null) 
          return t;
        // Sorts KindElements in place by start, so reading Start reorders the list; the first
        // element then holds the earliest start. A null or empty list yields DateTime.MinValue.
        KindElements.Sort(new Comparison<HolidayKindElement>((a, b) => a.Start.CompareTo(b.Start)));
        var first = KindElements.FirstOrDefault();
        t = (first == null) ? t : first.Start;
        
        return t;
      }
    }
    
    [SQLite.Ignore]
    public DateTime End
    {
      get
      {
        DateTime t = DateTime.MinValue;

        if (KindElements == null) 
          return t;
        // Sorts the list in place by end and takes the last element, which has the latest end. For
        // example, periods from day 3 to 5 and from day 1 to 2 give Start day 1 and End day 5, and
        // leave the list ordered by end.
        KindElements.Sort(new Comparison<HolidayKindElement>((a, b) => a.End.CompareTo(b.End)));
        var first = KindElements.LastOrDefault();
        t = (first == null) ? t : first.End;
        
        return t;
      }
    }

    [SQLite.Ignore]
    public int TotalDays { get; set; }

    private DateTime _submittedAt;
    private DateTime _creationDate;
    [SQLite.Ignore]
    public string RequestStateString
    {
      // With a cancellation present, the text is "storniert" followed by the cancellation's own
      // state, such as "storniert (genehmigt)" for an accepted cancellation. Otherwise it is the
      // request's state in German.
      get => Cancellation==null?HolidayRequestStateHelper.RequestToString(RequestState):HolidayRequestStateHelper.RequestToString(HolidayRequestState.Cancelled) + " ("+ HolidayRequestStateHelper.RequestToString(Cancellation.Status)+")";
    }

    [SQLite.Ignore]
    [JsonProperty("status")]
    public string BackendStatusString
    {
      get { return HolidayRequestStateHelper.RequestToString(RequestState, true); }
      set { RequestState = HolidayRequestStateHelper.StringToRequest(value); }
    }


    [SQLite.Ignore]
    public string Title
    {
      // Uses the derived Start and End, so reading Title also reorders KindElements. With no
      // periods, both dates show DateTime.MinValue.
      get => "vom " + Start.ToString("dd.MM.yyyy") + " bis " + End.ToString("dd.MM.yyyy");
    }

    public string DocNum { get; set; }

    [JsonProperty("cursor")]
    public string Cursor { get; set; }

    public SynchronizationStatus SyncStatus { get; set; }
    public string SyncError { get; set; }


    /// <summary>
    /// Paging values from IPaginable live only in memory and are not stored.
    /// </summary>
    [SQLite.Ignore]
    public int? PageNumber { get; set; }
    [SQLite.Ignore]
    public int TotalNumber { get; set; }
    [SQLite.Ignore]
    public int? NumPages { get; set; }
    [SQLite.Ignore]
    public int? ResultCount { get; set; }
    [SQLite.Ignore]
    public int? PageCount { get; set; }
    [SQLite.Ignore]
    public int? TotalPages { get; set; }
    [SQLite.Ignore]
    public int? ResultPages { get; set; }

    [SQLite.Ignore]
    public string NextPage { get; set; }
    [SQLite.Ignore]
    public string PrevPage { get; set; }

    /// <summary>
    /// Needs a non-null user, whose DistrictId becomes UserId. The new request has no periods and
    /// no cancellation, and its state is NotTransfered, which the backend string sends as
    /// "undecided".
    /// </summary>
    public static HolidayRequest CreateNewRequest(User currentUser)
    {
      return new HolidayRequest()
      {
        SyncStatus = SynchronizationStatus.Inserted,
        RequestState = HolidayRequestState.NotTransfered,
        User = currentUser,
        UserId = currentUser.DistrictId,
        KindElements = new List<HolidayKindElement>(),
        Cancellation = null,
        TotalDays = 0
      };
    }
    
    public HolidayRequest()
    {

    }
  }
}
