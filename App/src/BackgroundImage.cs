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

   /// <summary>
   /// Puts the background back where the frame holds the marker colour (ellaZa's bitmap restorer).
   /// </summary>
   public void UpdateBackground(byte[] first, byte[] second)
   {
      new ellaZa.Background.BitmapBackgroundRestorer(new ellaZa.Codecs.ImageLike.BackgroundData(background.primaryKey, background.secondaryKey), format).Restore(first, second);
   }
}
