/*
 * Serves a statistics web page that reads filter choices from the request and returns either an
 * HTML dashboard or a plain-text export. GetContent requires the shared static Statistics object.
 * It answers a "lookup" query straight from the static MetricsByName table; for any other request
 * it runs ParseQueryData once. Parsing fills instance fields: tag sets, the views to show, dates,
 * interval, server, list toggle states and collected messages. Every render step then reads those
 * fields. Bad input is not thrown: it becomes error text, which an export returns with status 400
 * and the HTML page lists above the graphs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
	public class Stats : Page
	{
		/// <summary>
		/// Chosen by ParseOutputFormat from m_registeredFormatters; when the requested name is
		/// unknown it is left unset and an error is recorded, so RenderExport returns the errors
		/// before it would reach this field.
		/// </summary>
		private IStatBuilder m_outputFormatter;

		// in minutes
		private const int m_defaultInterval = 60;

		/// <summary>
		/// These names are used both to read the request and to write the form inputs and
		/// statsgraph.aspx image URLs, so changing one changes both sides.
		/// </summary>
		public const string
			FromDateParam = "fromdate",
			ToDateParam = "todate",
			IntervalParam = "interval";

		/// <summary>
		/// Names of fields the page writes into its own form and reads back on the next submit.
		/// </summary>
		private const string
			m_outputParam = "output",
			m_useDefaultParam = "useDefault",
			m_graphSelector = "graphSelector",
			m_tagSelector = "tagSelector",
			m_tagFilterSetting = "filterSetting";

		private const string m_errorsSectionName = "Errors";
		private const string m_warningsSectionName = "Warnings";
		/// <summary>
		/// Numeric character reference codes written as "&amp;#code;" by AppendListHeader to mark a
		/// list as collapsed or expanded.
		/// </summary>
		private const string m_collapsedMarker = "9658";
		private const string m_expandedMarker = "9660";

		private const string m_dateFormatDisplay = "MM/DD/YYYY";
		/// <summary>
		/// Only fills the HTML pattern attribute for a month/day/four-digit-year check in the
		/// browser; the server parses with DateTime.TryParse instead.
		/// </summary>
		private const string m_dateFormatRegex = @"(0?[1-9]|1[0-2])\/(0?[1-9]|[12]\d|3[01])\/\d{4}";

		/// <summary>
		/// A date without a zone is taken as UTC and kept in UTC, which matches the
		/// DateTime.UtcNow.Date defaults used elsewhere.
		/// </summary>
		private const DateTimeStyles m_dateParsingStyles =
			DateTimeStyles.AllowLeadingWhite |
			DateTimeStyles.AllowTrailingWhite |
			DateTimeStyles.AllowInnerWhite |
			DateTimeStyles.AdjustToUniversal |
			DateTimeStyles.AssumeUniversal;


		/// <summary>
		/// Primary tags a view must carry to be shown; replaced in FilterTags by either the
		/// defaults or the tags ticked in the request.
		/// </summary>
		private Set<PrimaryTag> m_filterPrimaryTags = new Set<PrimaryTag>();

		private Set<SecondaryTag> m_filterSecondaryTags = new Set<SecondaryTag>();

		/// <summary>
		/// Secondary tags whose primary tags overlap the selected primary tags; any other secondary
		/// tag is drawn greyed out and disabled.
		/// </summary>
		private Set<SecondaryTag> m_displayedSecondaryTags = new Set<SecondaryTag>();

		/// <summary>
		/// Views whose header name appears as a query key; each gets a graph image and a ticked
		/// checkbox.
		/// </summary>
		private List<StatView> m_graphableViews = new List<StatView>();
		/// <summary>
		/// Views that pass the tag filter and feed both the stats table and exports.
		/// </summary>
		private List<StatView> m_viewsToDisplay = new List<StatView>();

		private int m_interval = m_defaultInterval;

		private readonly List<string> m_errorMessages = new List<string>();
		private readonly List<string> m_warnings = new List<string>();

		/// <summary>
		/// Shared by every request; it must be assigned before GetContent runs.
		/// </summary>
		public static Statistics Statistics;

		public Stats()
		{
		}

		public string GetContent()
		{

			if (Statistics == null)
			{
				throw new Exception("Must set a Zennetia.SyraLor.GeoStream.Server.Statistics object before displaying stats view page");
			}
			Statistics.CurrentRequest = HttpContext.Current.Request;

			// A lookup request returns a single metric value and skips all query parsing and page
			// rendering.
			var lookup = Request.QueryString["lookup"];
			if (lookup != null)
			{
				return HandleLookup(lookup);
			}

			ParseQueryData();

			// Set during parsing whenever the "output" parameter is non-empty, even if the format
			// name is invalid.
			if (m_isAlternativeOutput)
			{
				PrepareResponse();
				return RenderExport();
			}

			// The title fills the document's {0} placeholder and the rendered body fills {1}.
			return string.Format(m_documentFormat, Statistics.Title, RenderPage());
		}
		
		/// <summary>
		/// Keys in MetricsByName are lower-case, so the query is lower-cased before matching.
		/// "period" is read as seconds: period=300 asks for the average over a five-minute span.
		/// Without it, GetAverage receives null. A non-integer period or an unknown name returns
		/// error text instead of a number.
		/// </summary>
		private string HandleLookup(string query)
		{
			RollingAverage w;
			if (MetricsByName.TryGetValue(query.ToLower(), out w))
			{
				var periodstr = Request.QueryString["period"];
				if (periodstr != null)
				{
					int period;
					if (!int.TryParse(periodstr, out period))
					{
						return string.Format("Error: Could not parse {0} as int", periodstr);
					}
					return w.GetAverage(TimeSpan.FromSeconds(period)).ToString();
				}
				return w.GetAverage(null).ToString();
			}
			return "Error: Could not find value for query";
		}
		
		private void ParseQueryData()
		{
			// Parsing appends to lists, so running it twice would duplicate graph views and
			// messages.
			if (m_hasParsed)
			{
				return;
			}

			// Graph selection does not depend on the tag filter, so it runs first.
			ParseTaggedViews();

			var useDefaultTags = ParseUseDefault();
			var isAlternativeOutput = ParseOutputFormat();

			var filterSetting = ParseFilterSetting();

			FilterTags(useDefaultTags, isAlternativeOutput, filterSetting);
			// Dates must be parsed before ParseServerToLookUp, which asks for the servers within
			// this date range.
			ParseDates();
			ParseInterval();
			ParseServerToLookUp();
			ParseGraphToggleable();
			ParseTagToggleable();

			m_hasParsed = true;
		}

		/// <summary>
		/// An absent or unparseable value gives true. The page's own form always sends
		/// useDefault=false, so a form submit uses the ticked tags and a bare URL uses the default
		/// tags.
		/// </summary>
		private bool ParseUseDefault()
		{
			bool useDefaultSetting;
			if (bool.TryParse(Request.QueryString[m_useDefaultParam], out useDefaultSetting))
			{
				return useDefaultSetting;
			}

			// useDefault is either empty or not a valid boolean, so setting it to it's default value: true
			return true;
		}

		/// <summary>
		/// Only the presence of the key matters; a ticked checkbox sends its own value, which is
		/// ignored.
		/// </summary>
		private void ParseTaggedViews()
		{
			foreach (var statView in Statistics.StatViews)
			{
				if (Request.QueryString[statView.HeaderName] != null)
				{
					m_graphableViews.Add(statView);
				}
			}
		}

		/// <summary>
		/// An export with default tags takes the full view list, and the tag sets stay empty. Every
		/// other case picks its tag sets, works out which secondary tags to enable, and then
		/// filters views by the chosen setting.
		/// </summary>
		private void FilterTags(bool useDefaultTags, bool isAlternativeOutput, FilterSetting filterSetting)
		{
			if (isAlternativeOutput && useDefaultTags)
			{
				// exports with the default tags contain every view, so there is no need to filter.
				m_viewsToDisplay = Statistics.StatViews;
				return;
			}

			if (useDefaultTags)
			{
				m_filterPrimaryTags = Statistics.DefaultPrimaryTags;
				m_filterSecondaryTags = Statistics.DefaultSecondaryTags;
			}
			else // The user entered their own filter setting 
			{
				m_filterPrimaryTags = ParseuserTags(Statistics.AllPrimaryTags);
				m_filterSecondaryTags = ParseuserTags(Statistics.AllSecondaryTags);
			}

			UpdateDisplaySecondaryTags();
			FilterViews(filterSetting);
		}

		/// <summary>
		/// A tag counts as selected when its DisplayText appears as a query key, which is how the
		/// tag checkboxes are named.
		/// </summary>
		private Set<T> ParseuserTags<T>(List<T> tags)
			where T : StatsTag
		{
			var filterTags = new Set<T>();
			foreach (var tag in tags)
			{
				if (Request.QueryString[tag.DisplayText] != null)
				{
					filterTags.Add(tag);
				}
			}
			return filterTags;
		}

		/// <summary>
		/// A bad date adds an error and leaves that date at today. If the end falls before the
		/// start, the end is moved to the start, so the range is never negative.
		/// </summary>
		private void ParseDates()
		{
			if (!ParseDate(FromDateParam, out m_fromDate))
			{
				m_errorMessages.Add("Invalid start date format - expected format " + m_dateFormatDisplay);
			}
			if (!ParseDate(ToDateParam, out m_toDate))
			{
				m_errorMessages.Add("Invalid end date format - expected format " + m_dateFormatDisplay);
			}

			if (m_toDate < m_fromDate)
			{
				m_toDate = m_fromDate;
			}
		}

		/// <summary>
		/// The out value starts as today's UTC midnight, so both a missing and an unparseable value
		/// leave today in place. Only the unparseable case returns false.
		/// </summary>
		private bool ParseDate(string requestParam, out DateTime out_date)
		{
			// show stats for today by default
			out_date = DateTime.UtcNow.Date;

			if (Request.QueryString[requestParam] == null)
			{
				// if parameter was not set use default value - not necessarily a bad query
				return true;
			}

			DateTime parsedDate;
			if (DateTime.TryParse(Request.QueryString[requestParam], CultureInfo.InvariantCulture, m_dateParsingStyles, out parsedDate))
			{
				out_date = parsedDate;
				return true;
			}
			return false;
		}

		private void ParseInterval()
		{
			// HttpRequest's indexer also searches form, cookie and server variables, not just the
			// query string.
			if (Request[IntervalParam] == null)
				return;

			int requestedInterval;
			if (!int.TryParse(Request[IntervalParam], out requestedInterval))
			{
				m_errorMessages.Add("Invalid interval - expected a valid integer.");
				return;
			}

			m_interval = requestedInterval;
		}

		/// <summary>
		/// An empty server name becomes "Aggregated" and "this" becomes "This Server"; both names
		/// are always accepted. m_activeServers is static and only grows, so it holds names offered
		/// in earlier requests too. A name found there but not among this range's options only gets
		/// a warning. Any other unknown name gets an error listing the current options, or "none".
		/// </summary>
		private void ParseServerToLookUp()
		{
			m_serverToLookup = HandleAggViewServerName(Request["server"]);
			m_serverOptions = Statistics.GetServers(m_fromDate, m_toDate);
			m_activeServers.AddRange(m_serverOptions.Keys);

			var invalidServer = !IsServerNameConstant(m_serverToLookup)
			&& !m_serverOptions.ContainsKey(m_serverToLookup);

			if (invalidServer)
			{
				if (m_activeServers.Contains(m_serverToLookup))
				{
					m_warnings.Add(string.Format("Statistics for the specified server, {0},", m_serverToLookup)
					+ " are unavailable for the requested time period.");
					return;
				}
				var expectedSwitch = string.Empty;
				if (m_serverOptions.Count == 0)
				{
					expectedSwitch = "none";
				}
				else
				{
					var keys = new List<string>(m_serverOptions.Keys);
					var serverOpts = keys.ToArray();
					expectedSwitch = string.Format("one of: {0}", string.Join(", ", serverOpts));
				}

				m_errorMessages.Add(string.Format("Invalid server - expected {0}.", expectedSwitch));
			}
		}

		private bool IsServerNameConstant(string serverName)
		{
			var thisServer = Statistics.IsThisServer(serverName);
			var allServers = Statistics.IsAllServers(serverName);
			return thisServer | allServers;
		}




		/// <summary>
		/// The two lists have different defaults: the graph list is hidden unless the request asks
		/// otherwise, while the tag list is shown unless the request says "hidden".
		/// </summary>
		private void ParseGraphToggleable()
		{
			m_hideGraphList = Request[m_graphSelector] == null ||
						  Request[m_graphSelector].ToLowerInvariant() == "hidden";
		}

		private void ParseTagToggleable()
		{
			m_hideTagList = Request[m_tagSelector] != null &&
						Request[m_tagSelector].ToLowerInvariant() == "hidden";
		}

		/// <summary>
		/// Format names are matched without regard to case, because the formatter dictionary uses a
		/// case-insensitive comparer.
		/// </summary>
		private bool ParseOutputFormat()
		{
			if (string.IsNullOrEmpty(Request.QueryString[m_outputParam]))
			{
				return false;
			}
			m_isAlternativeOutput = true;
			if (!m_registeredFormatters.TryGetValue(Request.QueryString[m_outputParam], out m_outputFormatter))
			{
				m_errorMessages.Add(string.Format("Invalid output format - expected one of: {0}.",
								   string.Join(", ", new List<string>(m_registeredFormatters.Keys).ToArray())));
			}

			return m_isAlternativeOutput;
		}

		/// <summary>
		/// A missing or unrecognised value falls back to AllTags.
		/// </summary>
		private FilterSetting ParseFilterSetting()
		{
			FilterSetting setting;
			if (EnumParser<Enum>.TryParse(Request.QueryString[m_tagFilterSetting],
														   out setting))
			{
				m_filterSetting = setting;
			}
			else
			{
				m_filterSetting = FilterSetting.AllTags;
			}
			return m_filterSetting;
		}

		/// <summary>
		/// With AllTags, a view needs its primary tag selected and every one of its secondary tags
		/// selected, so a view with no secondary tags passes on its primary tag alone. With AnyTag,
		/// it needs its primary tag plus at least one selected secondary tag, so a view with no
		/// secondary tags is never kept. Example: a view tagged A with secondaries x and y, where A
		/// and x are selected, passes AnyTag but fails AllTags.
		/// </summary>
		private void FilterViews(FilterSetting filterSetting)
		{
			if (filterSetting == FilterSetting.AllTags)
			{
				m_viewsToDisplay = FilteredList(v =>
				{
					var keepView = true;
					if (!m_filterPrimaryTags.Contains(v.PrimaryTag))
					{
						keepView = false;
					}
					else
					{
						foreach (var tag in v.SecondaryTags)
						{
							if (!m_filterSecondaryTags.Contains(tag))
							{
								keepView = false;
							}
						}
					}
					return keepView;
				});
			}
			else if (filterSetting == FilterSetting.AnyTag)
			{
				m_viewsToDisplay = FilteredList(v =>
				{
					if (m_filterPrimaryTags.Contains(v.PrimaryTag))
					{
						foreach (var tag in v.SecondaryTags)
						{
							if (m_filterSecondaryTags.Contains(tag))
							{
								return true;
							}
						}
					}
					return false;
				});
			}
		}

		/// <summary>
		/// Keeps the order of Statistics.StatViews.
		/// </summary>
		private List<StatView> FilteredList(Func<StatView, bool> keep)
		{
			var viewsToDisplay = new List<StatView>();
			foreach (var statView in Statistics.StatViews)
			{
				if (keep(statView))
				{
					viewsToDisplay.Add(statView);
				}
			}
			return viewsToDisplay;
		}



		private void PrepareResponse()
		{
			// The status code is saved and restored around ClearHeaders, so the status set before
			// the export is kept while output and headers are reset.
			Response.Clear();
			var statusCode = Response.StatusCode;
			Response.ClearHeaders();
			Response.StatusCode = statusCode;
			Response.ContentType = "text/plain";
		}

		internal string RenderExport()
		{
			// Any parse error ends the export with status 400 and one message per line, before
			// stats are fetched or the formatter is used.
			if (m_errorMessages.Count > 0)
			{
				Response.StatusCode = 400;
				return string.Join(Environment.NewLine, m_errorMessages.ToArray());
			}
			try
			{
				var stats = Statistics.GetStats(m_viewsToDisplay, m_fromDate, m_toDate, m_interval, m_serverToLookup);
				var headers = m_viewsToDisplay;
				return m_outputFormatter.BuildStatReport(headers, stats);
			}
			catch (StatsStoreFetchException e)
			{
				// A store fetch failure returns its message as the body without changing the
				// status.
				return e.Message;
			}
		}

		/// <summary>
		/// Order matters. AppendDateChooser opens the form and the querybox div, and
		/// AppendFilterForm closes them, so the tag and graph lists in between are submitted with
		/// the form.
		/// </summary>
		internal string RenderPage()
		{
			var body = new StringBuilder();
			body.AppendLine($"<h1>{Statistics.Title}</h1>");
			AppendDateChooser(body);
			AppendPresetDateSelector(body);
			AppendGraphTagLists(body);
			AppendGraphList(body);
			AppendFilterForm(body);
			if (m_errorMessages.Count > 0)
			{
				AppendMessages(body, m_errorsSectionName, m_errorMessages);
			}
			if (m_warnings.Count > 0)
			{
				AppendMessages(body, m_warningsSectionName, m_warnings);
			}
			AppendLoadingTime(body);
			AppendGraphs(body);
			AppendStatsTable(body);
			AppendImports(body);
			return body.ToString();
		}

		/// <summary>
		/// A secondary tag is enabled when any primary tag it maps to is among the selected primary
		/// tags.
		/// </summary>
		private void UpdateDisplaySecondaryTags()
		{
			var displayedSecondary = Statistics.AllSecondaryTags.FindAll(
				(cb) => m_filterPrimaryTags.Intersects(Statistics.SecondaryToPrimaryTags[cb]));

			m_displayedSecondaryTags = new Set<SecondaryTag>(displayedSecondary);
		}

		/// <summary>
		/// Raw request values are echoed back (attribute-encoded) when present, so an invalid entry
		/// stays visible for correction. The parsed value is used only when the parameter is
		/// missing. The hidden "output" input starts empty, and ParseOutputFormat ignores an empty
		/// value, so a plain Update submit stays on the HTML page. The interval bounds come from
		/// Statistics.
		/// </summary>
		private void AppendDateChooser(StringBuilder body)
		{
			body.AppendFormat(@"
				<div class=""querybox"">
				<h2>Custom Query:</h2>
				<form name=""queryform"" action=""stats.aspx"" method=""get"">
				From: <input type=""text"" name=""{0}"" value=""{1}"" pattern=""{6}"" required title=""{7}"" />
				To:  <input type=""text"" name=""{2}"" value=""{3}"" pattern=""{6}"" required title=""{7}"" />
				Time interval (minutes): <input type=""number"" name=""{4}"" value=""{5}""
					min=""{9}"" max=""{10}"" required /><br />
				<input type = ""hidden"" name = ""{8}"" value = """" />",
				FromDateParam, HttpUtility.HtmlAttributeEncode(Request.QueryString[FromDateParam] ?? m_fromDate.ToString("d", CultureInfo.InvariantCulture)),
				ToDateParam, HttpUtility.HtmlAttributeEncode(Request.QueryString[ToDateParam] ?? m_toDate.ToString("d", CultureInfo.InvariantCulture)),
				IntervalParam, HttpUtility.HtmlAttributeEncode(Request.QueryString[IntervalParam] ?? m_interval.ToString()),
				m_dateFormatRegex, m_dateFormatDisplay, m_outputParam, Statistics.MaxMinIntervalSize, Statistics.MinMaxIntervalSize);
		}

		private void AppendPresetDateSelector(StringBuilder body)
		{
			// Presets are computed from the UTC date and passed to the page script's updateDates
			// as invariant-format dates plus an interval in minutes. Example: on a Wednesday,
			// DayOfWeek is 3, so "This week" starts three days back on Sunday. "Last week" runs
			// from ten days back to four days back, Sunday through Saturday.
			var today = DateTime.UtcNow.Date;

			body.Append("Presets: ");
			AppendPreset(body, "Today", today, today, m_defaultInterval);
			AppendPreset(body, "This week", today.AddDays(-(int)today.DayOfWeek), today, m_defaultInterval * 2); // week starts on Sunday
			AppendPreset(body, "Last week", today.AddDays(-(int)today.DayOfWeek - 7), today.AddDays(-(int)today.DayOfWeek - 1), m_defaultInterval * 2);
			AppendPreset(body, "Past 7 days", today.AddDays(-7), today, m_defaultInterval * 2);
			AppendPreset(body, "Past 14 days", today.AddDays(-14), today, m_defaultInterval * 2);
			AppendPreset(body, "This month", today.AddDays(-today.Day + 1), today, m_defaultInterval * 24);
			// The first of this month minus one month gives the start, and the day before the
			// first gives the end.
			AppendPreset(body, "Last month", today.AddDays(-today.Day + 1).AddMonths(-1), today.AddDays(-today.Day), m_defaultInterval * 24);
			AppendPreset(body, "This year", today.AddDays(-today.DayOfYear + 1), today, m_defaultInterval * 24);
			body.Append("<br /><br />");
		}

		private void AppendPreset(StringBuilder body,
								  string presetDisplay,
								  DateTime fromDate,
								  DateTime toDate,
								  int interval)
		{
			body.AppendFormat(
				@"<button type=""button"" onclick=""updateDates('{1}','{2}','{3}')"">{0}</button>",
				presetDisplay,
				fromDate.ToString("d", CultureInfo.InvariantCulture),
				toDate.ToString("d", CultureInfo.InvariantCulture),
				interval);
		}

		private void AppendGraphTagLists(StringBuilder body)
		{
			AppendListHeader(body, "Tags", m_tagSelector, m_hideTagList);
			AppendTagButton(body);
			AppendTagList(body, "Primary", Statistics.AllPrimaryTags, tag => FormatPrimaryTagForFilterList(tag));
			AppendTagList(body, "Secondary", Statistics.AllSecondaryTags, tag => FormatSecondaryTagForFilterList(tag));
			AppendServerSwitcherRenderer(body);
			AppendFooterForList(body);
		}

		private void AppendGraphList(StringBuilder body)
		{
			AppendListHeader(body, "Graphs", m_graphSelector, m_hideGraphList);
			AppendGraphSelectors(body);
			AppendFooterForList(body);
		}

		private void AppendListHeader(StringBuilder body,
			string listName,
			string paramName,
			bool isHidden)
		{
			// The hidden input carries the list's shown or hidden state back into the next
			// request, where ParseGraphToggleable or ParseTagToggleable reads it.
			body.AppendFormat(@"<input type=""hidden"" name=""{0}"" value=""{1}""/>", paramName, isHidden ? "hidden" : "visible");
			body.AppendFormat($@"<div class=""sectionSelector""><span id=""show{listName}"">");
			body.AppendFormat($@"&#{(isHidden ? m_collapsedMarker : m_expandedMarker)};");
			body.Append(@" <a href=""#"">");
			var toggle = isHidden ? $"Show {listName} Selector" : $"Hide {listName} Selector";
			body.AppendFormat(toggle);
			body.AppendFormat($@"</a></span><br /><div id=""{listName}List"" ");
			body.AppendFormat(isHidden ? @"style = ""display: none;"">" : @">");
		}

		private void AppendFooterForList(StringBuilder body)
		{
			body.Append(@"</div></div><br />");
		}

		/// <summary>
		/// Views are sorted by primary tag, and a bold heading row is started whenever the primary
		/// tag changes. Checkbox ids are numbered in that sorted order. A checkbox is ticked when
		/// its view was requested as a graph.
		/// </summary>
		private void AppendGraphSelectors(StringBuilder body)
		{
			var graphViewById = 0;
			body.Append(@"<table class=""graphGrid""><tr>");
			PrimaryTag prevTag = null;
			foreach (var view in GetViewsByPrimaryTag(Statistics.StatViews))
			{
				var tag = view.PrimaryTag;
				if (!tag.Equals(prevTag))
				{
					prevTag = tag;
					body.AppendFormat(@"</tr><tr><td><label><b>{0}</b></label></td></tr>", prevTag);
				}
				var id = "graphCheckbox" + graphViewById;
				graphViewById++;
				var isChecked = m_graphableViews.Contains(view);
				var cssForTag = isChecked ? "checked" : string.Empty;
				body.AppendFormat(@"<td><label><input type=""checkbox"" name=""{0}"" id=""{2}"" {1}/>{0}</label></td>", view.HeaderName, cssForTag, id);
			}
			body.Append("</tr></table>");
		}

		/// <summary>
		/// The radio values are the enum names, which ParseFilterSetting reads back on the next
		/// request.
		/// </summary>
		private void AppendTagButton(StringBuilder body)
		{
			body.Append(@"<div class=""radioButtonWrapper"">");
			body.Append(@"<label>Show statistic if: </label>");
			body.AppendFormat(@"<input type=""radio"" class=""radioButton"" name=""filterSetting"" id=""{0}"" value=""{0}""",
							  FilterSetting.AllTags);
			body.Append(m_filterSetting == FilterSetting.AllTags ? " checked />" : "/>");
			body.AppendFormat(@"<label for=""{0}"" id=""allTagsLabel""> all of its secondary tags are selected</label>",
							  FilterSetting.AllTags);

			body.AppendFormat(@"<input type=""radio"" class=""radioButton"" name=""filterSetting"" id=""{0}"" value = ""{0}""",
							  FilterSetting.AnyTag);
			body.Append(m_filterSetting == FilterSetting.AnyTag ? " checked />" : "/>");
			body.AppendFormat(@"<label for=""{0}"" id=""oneTagLabel""> any of its secondary tags are selected</label>",
							  FilterSetting.AnyTag);
			body.Append(@"</div><br>");
		}

		private void AppendTagList<T>(StringBuilder body,
										 string type,
										 List<T> tags,
										 Func<T, string> format)
										 where T : StatsTag
		{
			body.AppendFormat(@"<table class=""tagGrid""><tr><label><b>{0} Tags</b></label>", type);
			foreach (var tag in tags)
			{
				body.Append(format(tag)); // format the tag for html with respect to its type (PrimaryTag | SecondaryTag)
			}
			body.Append("</tr></table>");
		}

		private string FormatPrimaryTagForFilterList(PrimaryTag primaryTag)
		{
			var isTagChecked = m_filterPrimaryTags.Contains(primaryTag);
			var checkPrimaryTag = isTagChecked ? " checked" : string.Empty;
			return string.Format(
				@"<td><label><input type=""checkbox"" name=""{0}"" id=""{2}"" class= ""primaryTag""{1}/>{0}</label></td>",
				primaryTag.DisplayText, checkPrimaryTag, primaryTag.Id);
		}

		/// <summary>
		/// data-primaryTags holds the space-separated ids of the tag's primary tags, for example "3
		/// 7" with the trailing space trimmed. A tag with none of those primary tags selected is
		/// greyed and disabled, and browsers do not submit disabled inputs, so it drops out of the
		/// filter on the next submit.
		/// </summary>
		private string FormatSecondaryTagForFilterList(SecondaryTag secondaryTag)
		{
			var isTagChecked = m_filterSecondaryTags.Contains(secondaryTag);

			var isSecondaryInPrimaryTags = m_displayedSecondaryTags.Contains(secondaryTag);

			var checkSecondaryTag = isTagChecked ? " checked" : String.Empty;
			var colourSecondaryTag = isSecondaryInPrimaryTags
				? String.Empty
				: @"class=greyedOut";
			var disableSecondaryTag = isSecondaryInPrimaryTags
				? string.Empty
				: @" disabled";
			var primaryTags = String.Empty;
			if (Statistics.SecondaryToPrimaryTags.ContainsKey(secondaryTag))
			{
				foreach (var primaryTag in Statistics.SecondaryToPrimaryTags[secondaryTag])
				{
					primaryTags += primaryTag.Id + @" ";
				}
			}
			primaryTags = primaryTags.TrimEnd(' ');
			return string.Format(
			   @"<td><div><input type=""checkbox"" name=""{0}"" id=""{1}"" class=""secondaryTag"" data-primaryTags=""{2}""{3}{5}/><label for=""{1}"" {4}>{0}</label></div></td>",
			   secondaryTag.DisplayText,
			   secondaryTag.Id,
			   primaryTags,
			   checkSecondaryTag,
			   colourSecondaryTag,
			   disableSecondaryTag);
		}

		/// <summary>
		/// Sorts a copy by "primary:header" with ordinal comparison, so views sharing a primary tag
		/// sit together in header order and the source list is not changed.
		/// </summary>
		private static List<StatView> GetViewsByPrimaryTag(List<StatView> views)
		{
			List<StatView> sortedViews = new List<StatView>(views);
			sortedViews.Sort((sv1, sv2) => String.Compare(sv1.PrimaryTag + ":" + sv1.HeaderName,
														  sv2.PrimaryTag + ":" + sv2.HeaderName,
														  StringComparison.Ordinal));
			return sortedViews;
		}

		private void AppendServerSwitcherRenderer(StringBuilder body)
		{
			// The selector appears only when the date range has servers. The two fixed options
			// carry the same values that HandleAggViewServerName produces. Each listed option uses
			// the dictionary key as its value and the dictionary value as its text.
			if (m_serverOptions.Count > 0)
			{
				var currentServer = Request["server"] ?? string.Empty;

				body.AppendFormat(
				@"<br /><br />Server:
				<select name=""server"">
					<option value=""{2}""{0}>Aggregated (all servers in region)</option>
					<option value=""{3}""{1}>This server</option>
					<option value="""" disabled=""disabled"">----</option>",
				currentServer.Equals("Aggregated") || currentServer.Length == 0 ? " selected=\"selected\"" : "",
				currentServer.Equals("This Server") ? " selected=\"selected\"" : "",
				"Aggregated",
				"This Server");

				foreach (var name in m_serverOptions.Keys)
				{
					var isMatch = name.Equals(currentServer);

					body.AppendFormat(@"<option value=""{0}""{1}>{2}</option>",
									  name,
									  isMatch ? " selected=\"selected\"" : string.Empty,
									  m_serverOptions[name]);
				}

				body.Append("</select>");
			}
		}

		private void AppendFilterForm(StringBuilder body)
		{
			// This hidden field makes every form submit use the ticked tags instead of the
			// defaults.
			body.AppendFormat(@"<input type=""hidden"" name=""{0}"" value=""false"" />", m_useDefaultParam);
			body.Append(@"<button type=""submit"">Update</button>");
			// One export button per registered formatter, in dictionary order.
			foreach (var exportFormat in m_registeredFormatters.Keys)
			{
				AppendExportFormButton(body, exportFormat);
			}
			body.Append(@"</form></div>");
		}

		private void AppendExportFormButton(StringBuilder body, string exportFormat)
		{
			body.AppendFormat(@"<button type=""button"" value=""{0}"" onclick=""return submitExportForm(this);"">Export as {0}</button>", exportFormat);
		}

		private void AppendMessages(StringBuilder body, string title, List<string> messages)
		{
			// The title in lower case becomes a CSS class, giving "errors" or "warnings". Messages
			// are HTML-encoded because they can contain request text such as a server name.
			body.AppendFormat(@"<div class=""message-block {1}""><h3>{0}:</h3><ul>", title, title.ToLower());
			foreach (var error in messages)
			{
				body.AppendFormat(@"<li>{0}</li>", HttpUtility.HtmlEncode(error));
			}
			body.Append("</ul></div>");
		}

		private void AppendLoadingTime(StringBuilder body)
		{
			body.AppendLine("<p>Generated at " + DateTime.UtcNow.ToString("G") + " (UTC). There may be a delay of up to 10 minutes before new statistics appear.</p>");
		}

		private void AppendGraphs(StringBuilder body)
		{
			foreach (var header in m_graphableViews)
			{
				AppendGraph(body, header.HeaderName);
			}
		}

		/// <summary>
		/// Each graph image is requested with the same dates, interval and server as the table. The
		/// URL is attribute-encoded so that its ampersands are valid inside the src attribute.
		/// </summary>
		private void AppendGraph(StringBuilder body, string graphType)
		{
			var url = String.Format(@"statsgraph.aspx?{0}={1}&{2}={3}&{4}={5}&type={6}&server={7}", FromDateParam, m_fromDate.ToShortDateString(), ToDateParam,
							   m_toDate.ToShortDateString(), IntervalParam, m_interval, HttpUtility.UrlEncode(graphType), HttpUtility.UrlEncode(m_serverToLookup));

			body.AppendFormat(@"<img src=""{0}"" />", HttpUtility.HtmlAttributeEncode(url));
		}

		private void AppendStatsTable(StringBuilder body)
		{
			var headerText = @"<br><br><label>{0}</label>";

			// When the tag filter leaves no views, no stats are fetched and a notice is shown
			// instead.
			if (m_viewsToDisplay.Count == 0)
			{
				body.AppendFormat(headerText, "There are no statistics matching the selected tags");
				return;
			}

			try
			{
				var stats = Statistics.GetStats(m_viewsToDisplay, m_fromDate, m_toDate, m_interval, m_serverToLookup);

				var statsTable = new StatsTable(m_viewsToDisplay, stats);
				body.Append(statsTable.Render());
			}
			catch (StatsStoreFetchException e)
			{
				// A fetch failure shows its message in place of the table, while the rest of the
				// page still renders.
				body.AppendFormat(headerText, e.Message);
				return;
			}
		}

		/// <summary>
		/// Turns an empty name or "this" into the names that IsServerNameConstant and the server
		/// selector expect.
		/// </summary>
		private string HandleAggViewServerName(string serverName)
		{
			if (string.IsNullOrEmpty(serverName))
			{
				return "Aggregated";
			}
			if (serverName.Equals("this"))
			{
				return "This Server";
			}
			return serverName;
		}

		private void AppendImports(StringBuilder body)
		{
			body.Append(@"
				<script type=""text/javascript"" src=""resources/scripts/thirdparty/jquery/jquery-min.js""></script>
				<script src=""resources/scripts/StatsTable.js""></script>
				<script src=""resources/scripts/stats.js""></script>");
		}

		private enum FilterSetting
		{
			AllTags = 0,
			AnyTag = 1
		}

		#region Private members

		private Boolean m_hasParsed;

		private bool m_isAlternativeOutput;

		private Boolean m_hideGraphList;

		private Boolean m_hideTagList;

		private string m_serverToLookup;

		private Dictionary<string, string> m_serverOptions;

		#region Data fields

		private FilterSetting m_filterSetting;

		private DateTime m_fromDate;

		private DateTime m_toDate;

		#endregion data

		#region Private Consts



		private const string m_documentFormat = @"<!DOCTYPE html>
<html>
	<head>
		<link rel=""stylesheet"" type=""text/css"" href=""resources/styles/statstyle.css"">
		<title>{0}</title>
	</head>
	<body runat=""server"">
		{1}
	</body>
</html>";
		#endregion

		#region Static Private Members



		/// <summary>
		/// Keys are "&lt;lower-case worker name&gt;_&lt;metric&gt;". They are filled once when the
		/// type is first used and read by HandleLookup.
		/// </summary>
		internal static readonly Dictionary<string, RollingAverage> MetricsByName = new Dictionary<string, RollingAverage>();

		/// <summary>
		/// Static and only ever added to, so it collects every server name offered by any request
		/// and lets ParseServerToLookUp tell a known but idle server from an unknown one.
		/// </summary>
		private static readonly Set<string> m_activeServers = new Set<string>();

		static Stats()
		{
			// This is static because the data is shared between all instances of Stats
			var workers = WorkerPool.AllPools;
            foreach (var worker in workers)
            {
				// Lower-cased so that HandleLookup, which lower-cases the query, can match these
				// keys.
				var wname = worker.Name.ToString().ToLower();
                MetricsByName[wname + "_background_queue_max_time"] = worker.maxBackgroundQueueTime;
                MetricsByName[wname + "_active_max_time"] = worker.maxActiveTaskTime;
                MetricsByName[wname + "_queue_max_time"] = worker.maxQueueTimeMetric;
                MetricsByName[wname + "_background_queue_total_time"] = worker.totalBackgroundQueueTime;
                MetricsByName[wname + "_active_total_time"] = worker.totalActiveTaskTime;
                MetricsByName[wname + "_queue_total_time"] = worker.totalQueueTime;
                MetricsByName[wname + "_time_to_start"] = worker.timeToStartNewTask;
                MetricsByName[wname + "_rejections_per_min"] = worker.rejectionsPerMinute;
                MetricsByName[wname + "_rejection_rate"] = worker.rejectionRate;
                MetricsByName[wname + "_active_utilization"] = worker.activeUtilization;
                MetricsByName[wname + "_queue_utilization"] = worker.queueUtilization;
                MetricsByName[wname + "_active_average_time"] = worker.averageActiveTaskTime;
                MetricsByName[wname + "_queue_average_time"] = worker.averageQueueTime;
                MetricsByName[wname + "_active_free_slots"] = worker.availableActiveSlots;
                MetricsByName[wname + "_queue_free_slots"] = worker.availableQueueSlots;
                MetricsByName[wname + "_active_used_slots"] = worker.activeTaskCountMetric;
                MetricsByName[wname + "_queue_used_slots"] = worker.queuedTaskCountMetric;
            }
		}

		/// <summary>
		/// Keys are matched without regard to case, so output=csv or output=Json selects a
		/// formatter. The key order also sets the order of the export buttons.
		/// </summary>
		private static readonly Dictionary<String, IStatBuilder> m_registeredFormatters =
				new Dictionary<string, IStatBuilder>(StringComparer.InvariantCultureIgnoreCase)
					{
						{"CSV", new CsvStatFormatter()},
						{"JSON", new StatsTableExporter()}
					};

		#endregion static

		#endregion private
	}
}
