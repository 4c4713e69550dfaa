// Stand-in for the maker's sound manager internals: the audio source owner and wrapper types that
// Zenmetor.SoundManager.Internals' provider interface names. No audio device is rebuilt, so they
// carry nothing.
namespace Zenmetor.SoundManager.Internals
{
	public interface IAudioSourceOwner
	{
	}

	public interface IAudioSourceWrapper
	{
	}
}
