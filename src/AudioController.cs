/// <summary>
/// Kinds of audio sub-item: a direct clip, or another item.
/// </summary>
public enum AudioSubItemType
{
  Clip = 0,
  Item = 1,
}

public enum AudioPickSubItemMode
{
  Disabled = 0,
  Random = 1,
  RandomNotSameTwice = 2,
  Sequence = 3,
  SequenceWithRandomStart = 4,
  AllSimultaneously = 5,
  TwoSimultaneously = 6
}
