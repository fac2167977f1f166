/*
 * Declares a parameterless factory delegate that returns an AppDataClass.
 */
namespace Client.Wpf.Helpers
{
  public delegate AppDataClass AppDataClassDelegate();
}
