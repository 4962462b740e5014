/*
 * Cuts one horizontal strip image into square animation frames and picks a frame by elapsed time.
 * The frame count is the strip's width-to-height ratio, rounded. Frames are re-cut whenever a
 * different render size is requested. Each animation runs to the last frame once more before it
 * stops.
 */
using System;
using NGraphics;

namespace CalteRo {
  public class GameItem {
    public bool animRunning = false;

    private DateTime animStart;
    private IImage rawImage;
    private IImage[] originalImages;
    private int steps;
    private int lastStep;
    private int renderedSize;
    private bool onceMore;

    public GameItem(String name) {
      rawImage = Platforms.Current.LoadImage(name);
      // Example: a 400x100 strip gives 4 frames.
      steps = (int)Math.Round(rawImage.Size.Width /rawImage.Size.Height);
      originalImages = new IImage[steps];
      animStart = DateTime.Now;
      onceMore = true;
    }

    private void PrepareImages(int inRenderedSize) {
      Size s = new Size(inRenderedSize);
      Size bigSize = new Size(inRenderedSize*4);
      for (int i = 0; i < steps; i++) {
        IImageCanvas cv = Platforms.Current.CreateImageCanvas(s, 2, true);
        IImageCanvas bigCv = Platforms.Current.CreateImageCanvas(bigSize, 1, true);
        // The whole strip is drawn at four times the target size and shifted left by i frame
        // widths, then scaled down onto the final canvas.
        bigCv.DrawImage(rawImage, new Rect(new Point(-bigSize.Width*i, 0), new Size(bigSize.Width*steps, bigSize.Height)), 1);
        cv.DrawImage(bigCv.GetImage(), new Rect(cv.Size), 1);
        originalImages[i] = cv.GetImage();
      }

      renderedSize = inRenderedSize;
    }

    public IImage GetImage(int inRenderedSize) {
      if (renderedSize != inRenderedSize) {
        PrepareImages(inRenderedSize);
      }
      // The timing is four frames per second, offset by half a frame: at 1.0 s, floor(4 - 0.5) =
      // 3. The result is clamped to the strip and to one past the previous frame, so no frame is
      // skipped.
      int wantedStep = (int)Math.Min(steps-1, Math.Max(0, Math.Floor(DateTime.Now.Subtract(animStart).TotalSeconds * 4 -.5)));
      wantedStep = Math.Min(lastStep + 1, wantedStep);
      animRunning = !(wantedStep == steps-1);
      lastStep = wantedStep;
      if (!animRunning && onceMore) {
        animRunning = true;
        onceMore = false;
        animStart = DateTime.Now;
      }
      return originalImages[wantedStep];
    }

    public void Replay() {
      animStart = DateTime.Now;
      onceMore = true;
    }
  }
}
