/*
 * Builds a short text signature for an asset from sizes and counts in its field tree, with the
 * parts joined by slashes. A 512 by 256 texture gives "512x256". A mesh combines its vertex count,
 * index-buffer byte length, submesh count and bind-pose count. Classes that are not listed give an
 * empty string.
 */
using System;
using System.Globalization;
using AssetsTools.NET;
using AssetsTools.NET.Extra;

namespace UltrakillV1.Setup.Unity;

/// <summary>
/// A coarse shape of an asset. These say what the asset was made of,
/// never what it is for or whether anything needs it.
/// </summary>
public static class Signatures
{
    /// <summary>
    /// Clip length is written with invariant culture and three decimals, so 1.5 seconds reads
    /// "t1.500" on any machine. A Font counts its font-data bytes whether they are stored packed or
    /// element-wise.
    /// </summary>
    public static string Of(AssetClassID type, AssetTypeValueField f) => type switch
    {
        AssetClassID.Mesh =>
            "v" + f["m_VertexData"]["m_VertexCount"].AsUInt +
            "/i" + FieldCopier.ReadBytes(f["m_IndexBuffer"]).Length +
            "/s" + f["m_SubMeshes"]["Array"].Children.Count +
            "/b" + f["m_BindPose"]["Array"].Children.Count,
        AssetClassID.Texture2D =>
            f["m_Width"].AsInt + "x" + f["m_Height"].AsInt,
        AssetClassID.AnimationClip =>
            "t" + (f["m_MuscleClip"]["m_StopTime"].AsFloat - f["m_MuscleClip"]["m_StartTime"].AsFloat)
                .ToString("F3", CultureInfo.InvariantCulture) +
            "/b" + f["m_ClipBindingConstant"]["genericBindings"]["Array"].Children.Count,
        AssetClassID.Avatar =>
            "n" + f["m_Avatar"]["m_AvatarSkeleton"]["data"]["m_Node"]["Array"].Children.Count +
            "/t" + f["m_TOS"]["Array"].Children.Count,
        AssetClassID.AnimatorController => "c" + f["m_AnimationClips"]["Array"].Children.Count + "/t" + f["m_TOS"]["Array"].Children.Count,
        AssetClassID.AudioClip => f["m_Channels"].AsInt + "ch/" + f["m_Frequency"].AsInt,
        AssetClassID.Font => "f" + (f["m_FontData"]["Array"] is { Value.ValueType: AssetValueType.ByteArray } bytes ? bytes.AsByteArray.Length : f["m_FontData"]["Array"].Children.Count),
        AssetClassID.Sprite => $"{Round(f["m_RD"]["textureRect"]["width"].AsFloat)}x{Round(f["m_RD"]["textureRect"]["height"].AsFloat)}",
        _ => "",
    };

    /// <summary>
    /// Rounds ties to even, so a sprite rect 10.5 wide reads as 10.
    /// </summary>
    static string Round(float v) => Math.Round((double)v).ToString(CultureInfo.InvariantCulture);
}
