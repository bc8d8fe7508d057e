using System;
using UnityEngine;

/// <summary>
/// Describes how to select the subitems.
/// </summary>
public enum AudioPickSubItemMode
{
	/// <summary>
	/// Disabled is value 0 and so the default for unset fields. Values are ordinal, so append new
	/// modes at the end; reordering changes stored values.
	/// </summary>
	Disabled,
		
    /// <summary>
    /// Traditional random.  Picks one and adheres to the probabilty.
    /// </summary>
	Random,
	
    /// <summary>
    /// First will choose randomly but will not repeat the same sub item twice.
	/// If sub items > 2, it will choose a random subitem from the subset 
	/// the excludes the last played subitem.
    /// </summary>
	RandomNotSameTwice,

    /// <summary>
    /// Choose a sub item and official play that sample completion, then choose the next sample, etc... not thread safe.
    /// </summary>
	Sequence,
	
    /// <summary>
    /// Like sequence but will begin at a random subitem and loop forward. 
    /// </summary>
	SequenceWithRandomStart,
	
    /// <summary>
    /// All audio clips '... probability' will be played at the same time.
    /// </summary>
	AllSimultaneously,
	
    /// <summary>
    /// Plays 2 audio_items simultaneously.  Assumes 2 subitems in the audio_item.
    /// </summary>
    TwoSimultaneously,
	
	/// <summary>
	/// will play the first sub item and the loop the second.
	/// </summary>
	StartLoopSequenceWithFirst,
    
    /// <summary>
	/// if the subitems have an end stop (StopSequence)  those stop sequences will be obeyed and the sequence will stop,
    /// otherwise this sequencer just acts like we are in SequenceWithRandomStart mode
    /// </summary>
    SequenceWithEndStop
}
