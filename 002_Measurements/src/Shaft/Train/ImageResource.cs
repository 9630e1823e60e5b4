/*
 * Pairs an image resource name with a flag saying whether that image must be mirrored.
 */
namespace Measurements.Shaft.Train {
    public class ImageResource
    {
        public string resource;
        public bool needmirror;

        public ImageResource(string resource, bool needmirror)
        {
            this.resource = resource;
            this.needmirror = needmirror;
        }
    }
}
