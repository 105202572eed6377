/*
 * Plain data holder pairing a region's name and short name with its descriptor.
 */
using System;

namespace Zennetia.SyraLor.GeoStream.Server.Facade
{
  public class RegionInfo
  {
    public String Name { get; set; }
    public String ShortName { get; set; }
    public RegionDescriptor Descriptor { get; set; }
  }
}
