/*
 * Builds a string key for cached statistics from a date, a collation level and an optional page
 * name, and tests keys for equality and recency. The key text is built on the first read of Key
 * and then cached, and setting PageName clears it so the next read rebuilds it. Year and Month are
 * not in the key text, so comparisons check them as well. Server is carried and copied but never
 * enters the key.
 */
using System;
namespace NativeInterop {
 internal class StatisticsCacheKey {
  private string key;
  private string pageName;// might be null
  private int year;
  private int month;
  private DateTime date;
  private Zennetia.SyraLor.GeoStream.Server.Statistics.Collation collationLevel;
  private string server;
  public StatisticsCacheKey( DateTime date,
    Zennetia.SyraLor.GeoStream.Server.Statistics.Collation collation ) {
   Year = date.Year;
   Month = date.Month;
   Date = date;
   CollationLevel = collation;
   Server = null;
  }
  public StatisticsCacheKey( StatisticsCacheKey other )
   : this( other.Date, other.CollationLevel ){
   pageName = other.PageName;
   Server = other.Server;
  }
  public int Year {
   get { return year; }
   private set{ year = value; }
  }
  public int Month {
   get { return month; }
   private set{ month = value; }
  }
  public DateTime Date {
   get { return date; }
   private set{ date = value; }
  }
  public Zennetia.SyraLor.GeoStream.Server.Statistics.Collation CollationLevel {
   get { return collationLevel; }
   private set{ collationLevel = value; }
  }
  // String representation of Date, CollationLevel and PageName
  public string Key {
   get { return key ??
     (key = BuildKey( Date, CollationLevel )); }
  }
  public string Server {
   get { return server; }
   set{ server = value; }
  }
  public string PageName {
   get { return pageName; }
   set {
    pageName = value;
    key = null;
   }
  }
  public bool IsSameKey( StatisticsCacheKey other ) {
   // The key text holds only the day, so Year and Month are compared separately to tell the same
   // day in different months apart.
   return Year == other.Year && Month == other.Month &&
          Key.Equals( other.Key );
  }
  private string BuildKey( DateTime date,
    Zennetia.SyraLor.GeoStream.Server.Statistics.Collation collation ) {
   string result = string.Empty;
   if( date != default( DateTime ) ) {
    if( collation == Zennetia.SyraLor.GeoStream.Server.Statistics.Collation.TwoHourCollation ) {
     int blockHours = 2;
     // Integer division rounds down to an even hour: 15:40 gives 15 / 2 * 2 = 14, so the key for
     // the 9th reads 9-14.00.
     int blockStart = date.Hour / blockHours * blockHours;
     result = string.Format( "{0}-{1}.00", date.Day, blockStart );
    } else {
     result = string.Format( "{0}", date.Day );
    }
    if( pageName != null ) {
     result += "_" + pageName;
    }
   } else if( pageName != null ) {
    result = pageName;
   }
   return result;
  }
  public bool IsCurrentOrRecent() {
   // The key is the day or hour block, followed by the page name when one is set.
   // We consider a key to be 'current' if it is that specified by UTC now, or by UTC now minus the dump window.
   DateTime now = DateTime.UtcNow;
   // BuildKey appends this key's own page name, so a match needs both the same day (or two-hour
   // block) and the same page.
   bool isCurrent = Year == now.Year && Month == now.Month && Key.Equals(
     BuildKey( now, CollationLevel ) );
   DateTime previous = now.Subtract( Zennetia.SyraLor.GeoStream.Server.Statistics.DumpWindow );
   bool isPrevious = Year == previous.Year && Month == previous.Month && Key.Equals( BuildKey( previous, CollationLevel ) );
   return isCurrent || isPrevious;
  }
 }
}
