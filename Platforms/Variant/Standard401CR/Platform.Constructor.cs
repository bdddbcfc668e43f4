/*
 * Gives Platform a public parameterless constructor that only runs the PlatformX01 base
 * constructor.
 */
namespace Platforms.Variant.Standard401CR
{
   public partial class Platform : Platforms.Base.X01.PlatformX01
   {                                              
      public Platform() : base()
      {
      }
   }
}
