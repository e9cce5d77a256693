/*
 * Renders a character portrait with an orbit camera, reusing PickupIconRenderer with brighter
 * lighting and including skinned meshes. The result is layered over a background plate. Compose
 * masks the model to the plate's alpha and adds a blurred dark halo under it. An optional border
 * is drawn on top.
 */
using System;
using AssetsTools.NET;
using UltrakillV1.Setup.Imaging;

namespace UltrakillV1.Setup.Render
{
    public sealed class PortraitRenderer
    {
        /// <summary>
        /// Orbit parameters: the point looked at is (0, TargetY, 0), at Distance units, with Yaw
        /// and Pitch in degrees.
        /// </summary>
        public double TargetY = 1.4;
        public double Distance = 1.45;
        public double Yaw = 32;
        public double Pitch = -8;
        public double Fov = 28;
        public (double x, double y, double z) Light = (0.45, -0.55, -0.7);
        /// <summary>
        /// Passed to the inner renderer as case-insensitive material-name prefixes to leave out.
        /// </summary>
        public string[] SkipMaterials = ["V1Wing"];

        public RgbaImage Render(SceneReader scene, long rootGameObject, RgbaImage plate, RgbaImage border)
        {
            var renderer = new PickupIconRenderer(scene);
            renderer.Ambient = 0.35;
            renderer.AmbientBlue = 0.38;
            renderer.Light = 0.95;
            renderer.Specular = 0.3;
            renderer.SkipMaterials = SkipMaterials;
            var yaw = Yaw * Math.PI / 180;
            var pitch = Pitch * Math.PI / 180;
            var target = (0.0, TargetY, 0.0);
            // Yaw 0 and pitch 0 place the eye at (0, TargetY, Distance). With the defaults,
            // sin(-8°)·1.45 ≈ -0.2, so the eye sits about 1.2 high and looks slightly upward at
            // the target.
            var eye = (Math.Sin(yaw) * Math.Cos(pitch) * Distance, TargetY + Math.Sin(pitch) * Distance, Math.Cos(yaw) * Math.Cos(pitch) * Distance);
            var body = renderer.RenderDrawables(scene.Drawables(rootGameObject, true), eye, target, Fov, Light);
            return Compose(plate, body, border);
        }

        /// <summary>
        /// A null plate becomes an opaque dark background the size of the model. The model's alpha
        /// is multiplied by the plate's alpha, so it shows only where the plate has content. The
        /// halo is the model alpha dilated over 9, blurred by 6, masked the same way, tinted black
        /// and composited before the model. Both loops index the model by plate pixel, so the two
        /// images must share a pixel count.
        /// </summary>
        public static RgbaImage Compose(RgbaImage plate, RgbaImage model, RgbaImage border)
        {
            var image = plate != null ? plate.Clone() : RgbaImage.Solid(model.Width, model.Height, 0.06f, 0.07f, 0.1f, 1);

            var content = Mask.AlphaOf(image);
            model = model.Clone();
            for (var i = 0; i < content.Values.Length; i++) model.Pixels[i * 4 + 3] *= content.Values[i];
            var glow = ImageOps.GaussianBlur(ImageOps.MaxFilter(Mask.AlphaOf(model), 9), 6);
            for (var i = 0; i < content.Values.Length; i++) glow.Values[i] *= content.Values[i];
            ImageOps.AlphaComposite(image, ImageOps.Tinted(glow, 0, 0, 0, 150), 0, 0);
            ImageOps.AlphaComposite(image, model, 0, 0);
            if (border != null) ImageOps.AlphaComposite(image, border, 0, 0);
            return image;
        }
    }
}
