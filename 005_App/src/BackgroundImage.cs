using cytaRia.Imaging;

/// <summary>
/// Pairs a background with the pixel format needed to read it. Neither can change after
/// construction.
/// </summary>
internal sealed class BackgroundImage : IBackgroundUpdater
{
   private readonly BytePairKey background;
   private readonly BitmapFormat format;

   public BackgroundImage(BytePairKey background, BitmapFormat format)
   {
      this.background = background;
      this.format = format;
   }

   public BytePairKey Background
   {
      get
      {
         return background;
      }
   }

   public BitmapFormat GetFormat()
   {
      return format;
   }
}
