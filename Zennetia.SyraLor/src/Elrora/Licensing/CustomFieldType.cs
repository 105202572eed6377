/*
 * Seven constants, valued 0 to 6 in declaration order, Text through Password.
 */
namespace Elrora.Licensing
{
   internal enum CustomFieldType
   {
      Text,
      MultiLine,
      Checkbox,
      Custom,
      Header,
      Address,
      Password
   }
}
