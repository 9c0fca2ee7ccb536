/*
 * Banner size choices, fixed or automatic, with byte values from zero to six.
 */
namespace com.beltelor.LORVARELGame.Configuration {
  public enum AmazonAdSize : byte {
    SIZE_320x50 = 0,
    SIZE_300x250 = 1,
    SIZE_600x90 = 2,
    SIZE_728x90 = 3,
    SIZE_1024x50 = 4,
    SIZE_AUTO = 5,
    SIZE_AUTO_NO_SCALE = 6
  }
}
