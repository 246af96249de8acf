// Stand-in for the HoneyTracks analytics SDK: the component the scene's "HoneyTracksManager" object carries.
public class HoneyTracksManager : HoneyTracksManagerBase {
}
