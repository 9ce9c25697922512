// Stand-in for DOTween (DG.Tweening), the tweening library.
namespace DG.Tweening
{
}
