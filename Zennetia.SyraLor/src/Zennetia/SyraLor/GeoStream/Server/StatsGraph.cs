/*
 * Renders one statistic as a graph page. It reads the date range, the interval in minutes, the
 * server and the statistic type from the request, fetches the blocks for that single view, and
 * passes times and values to the subclass's MakeGraph. Missing dates default to today and a
 * missing interval defaults to 12.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
namespace Zennetia.SyraLor.GeoStream.Server {
 public abstract class StatsGraph:Page {
  protected abstract void MakeGraph( DateTime[] xdata, double[] ydata, string title, string yAxisLabel, 
    string labelFormat, bool showDates, StatView.Unit unit );
  protected void Page_Load( object sender, EventArgs e ) {
   DateTime fromDate = DateTime.Today;
   DateTime toDate = DateTime.Today;
   int interval = 12;
   if( Request[ "fromdate" ] != null ) { fromDate = DateTime.Parse( Request[ "fromdate" ] ); }
   if( Request[ "todate" ] != null ) { toDate = DateTime.Parse( Request[ "todate" ] ); }
   if( Request[ "interval" ] != null ) { interval = int.Parse( Request[ "interval" ] ); }
   string server = Request[ "server" ];
   if( string.IsNullOrEmpty( server ) ) { server = null; }
   StatView view = Stats.Statistics.GetView( Request[ "type" ] );
   if( view == null ) { throw new Exception( "Unrecognised statistic type" ); }
   List<StatBlock> blocks = Stats.Statistics.GetStats( new List<StatView>() { view },
    fromDate, toDate,
    interval, server );
   int count = blocks.Count;
   DateTime[] times = new DateTime[ count ];
   double[] values = new double[ count ];
   // Each time is fromDate plus i * interval minutes and is not read from the block, so with an
   // interval of 12, index 5 falls 60 minutes after fromDate.
   for( int i = 0; i < count; i++ ) {
    times[ i ] = fromDate.AddMinutes( i * interval );
   }
   for( int j = 0; j < count; j++ ) {
    values[ j ] = view.GetValue( blocks[ j ] );
   }
   // Dates are shown on the axis only when the range spans more than one whole day.
   MakeGraph( times, values, MakeTitle( view.HeaderName, fromDate, toDate, interval ), view.HeaderName, "{0:N0}", (toDate - fromDate).Days > 1, view.Units );
  }
  protected T Max<T>( T[] xs ) where T : IComparable {
   T result;
   // Because the search starts from default(T), the result stays default(T) when no element
   // exceeds it, for example 0 for an array of negative doubles.
   result = default( T );
   for( int i = 0; i < xs.Length; i++ ) {
    if( xs[ i ].CompareTo( result ) > 0 ) {
     result = xs[ i ];
    }
   }
   return result;
  }
  private string MakeTitle( string headerName, DateTime fromDate, DateTime toDate, int interval ){
   return headerName + " per " + IntervalName( interval ) + " " + fromDate.ToShortDateString() + "-" + toDate.ToShortDateString();
  }
  private string IntervalName( int interval ) {
   // The day case is tested before the whole-hours case, which would otherwise turn 1440 into 24h.
   // Other examples are 120 giving 2h, 90 giving 1h30m and 12 giving 12m.
   if( interval == 24 * 60 ) { return "day"; } 
   if( interval == 60 ) { return "hour"; } 
   if( interval % 60 == 0 ) { return interval / 60 + "h"; } 
   if( interval > 60 ) { return interval / 60 + "h" + interval % 60 + "m"; } 
   return interval + "m";
  }
 }
}
