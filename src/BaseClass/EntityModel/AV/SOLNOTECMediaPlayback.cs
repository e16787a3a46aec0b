/*
 * Models a player's transport. It holds the handlers a caller invokes to play, pause, skip or
 * scan, plus the current status, the details of what is playing, and a set of feature flags. A
 * device assigns the handlers and keeps status and contentInfo up to date, while callers read
 * those and invoke the handlers. Every handler receives the Pulse, High or Low value its caller
 * passes, so one delegate serves all three.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.BaseClass.EntityModel.AV
{
    /// <summary>
    /// Forward and Reverse are states separate from Play. The Kodi tests expect them after a
    /// forward or reverse scan.
    /// </summary>
    public enum SOLNOTECMediaPlaybackPlaybackStatus
    {
        Stop,
        Play,
        Pause,
        Forward,
        Reverse
    }

    /// <summary>
    /// The text shown for the current item. The player tests expect these fields to be emptied, not
    /// left stale, once nothing is playing.
    /// </summary>
    public class SOLNOTECMediaPlaybackContentInfo
    {
        string titleValue = string.Empty;
        public string Title { get => titleValue; set => titleValue = value; }

        string artistValue = string.Empty;
        public string Artist { get => artistValue; set => artistValue = value; }

        string albumValue = string.Empty;
        public string Album { get => albumValue; set => albumValue = value; }

        string descriptionValue = string.Empty;
        public string Description { get => descriptionValue; set => descriptionValue = value; }
    }

    public class SOLNOTECMediaPlayback
    {
        /// <summary>
        /// These start null until a device assigns them, and calling an unassigned one directly
        /// throws NullReferenceException.
        /// </summary>
        public Action<SOLNOTECCommandFunction> onPlay;
        public Action<SOLNOTECCommandFunction> onPause;
        public Action<SOLNOTECCommandFunction> onTogglePlayPause;
        public Action<SOLNOTECCommandFunction> onStop;
        public Action<SOLNOTECCommandFunction> onNext;
        public Action<SOLNOTECCommandFunction> onPrevious;
        public Action<SOLNOTECCommandFunction> onForwardSkip;
        public Action<SOLNOTECCommandFunction> onReverseSkip;
        public Action<SOLNOTECCommandFunction> onForwardScan;
        public Action<SOLNOTECCommandFunction> onReverseScan;

        /// <summary>
        /// Starts at Stop, so a new instance reports a stopped player until a device writes another
        /// status.
        /// </summary>
        SOLNOTECMediaPlaybackPlaybackStatus statusValue = SOLNOTECMediaPlaybackPlaybackStatus.Stop;
        public SOLNOTECMediaPlaybackPlaybackStatus status { get => statusValue; set => statusValue = value; }

        /// <summary>
        /// Starts as an empty record, not null. The setter can swap in a whole new object, and a
        /// reader that kept the earlier reference would not see the new values, which is why the
        /// player tests read it again after each change.
        /// </summary>
        SOLNOTECMediaPlaybackContentInfo contentInfoValue = new SOLNOTECMediaPlaybackContentInfo();
        public SOLNOTECMediaPlaybackContentInfo contentInfo { get => contentInfoValue; set => contentInfoValue = value; }

        /// <summary>
        /// Every has-flag starts false, and nothing in this class reads or enforces them, so each
        /// one holds only what the device sets.
        /// </summary>
        bool hasContentInfoValue = false;
        public bool hasContentInfo { get => hasContentInfoValue; set => hasContentInfoValue = value; }

        bool hasChapterPositionValue = false;
        public bool hasChapterPosition { get => hasChapterPositionValue; set => hasChapterPositionValue = value; }

        bool hasPositionValue = false;
        public bool hasPosition { get => hasPositionValue; set => hasPositionValue = value; }

        bool hasRepeatModeValue = false;
        public bool hasRepeatMode { get => hasRepeatModeValue; set => hasRepeatModeValue = value; }

        bool hasShuffleModeValue = false;
        public bool hasShuffleMode { get => hasShuffleModeValue; set => hasShuffleModeValue = value; }

        bool hasEjectValue = false;
        public bool hasEject { get => hasEjectValue; set => hasEjectValue = value; }

        bool hasFavoriteValue = false;
        public bool hasFavorite { get => hasFavoriteValue; set => hasFavoriteValue = value; }

        bool hasFirstValue = false;
        public bool hasFirst { get => hasFirstValue; set => hasFirstValue = value; }

        bool hasLastValue = false;
        public bool hasLast { get => hasLastValue; set => hasLastValue = value; }

        bool hasLiveValue = false;
        public bool hasLive { get => hasLiveValue; set => hasLiveValue = value; }

        bool hasNextDiscValue = false;
        public bool hasNextDisc { get => hasNextDiscValue; set => hasNextDiscValue = value; }

        bool hasPreviousDiscValue = false;
        public bool hasPreviousDisc { get => hasPreviousDiscValue; set => hasPreviousDiscValue = value; }

        bool hasRecordValue = false;
        public bool hasRecord { get => hasRecordValue; set => hasRecordValue = value; }

        bool hasRepeatValue = false;
        public bool hasRepeat { get => hasRepeatValue; set => hasRepeatValue = value; }

        bool hasReplayValue = false;
        public bool hasReplay { get => hasReplayValue; set => hasReplayValue = value; }

        bool hasSelectItemValue = false;
        public bool hasSelectItem { get => hasSelectItemValue; set => hasSelectItemValue = value; }

        bool hasSetRepeatModeValue = false;
        public bool hasSetRepeatMode { get => hasSetRepeatModeValue; set => hasSetRepeatModeValue = value; }

        bool hasSetShuffleModeValue = false;
        public bool hasSetShuffleMode { get => hasSetShuffleModeValue; set => hasSetShuffleModeValue = value; }

        bool hasShuffleValue = false;
        public bool hasShuffle { get => hasShuffleValue; set => hasShuffleValue = value; }

        bool hasSpeedSlowValue = false;
        public bool hasSpeedSlow { get => hasSpeedSlowValue; set => hasSpeedSlowValue = value; }

        bool hasUserFeedbackNegativeValue = false;
        public bool hasUserFeedbackNegative { get => hasUserFeedbackNegativeValue; set => hasUserFeedbackNegativeValue = value; }

        bool hasUserFeedbackPositiveValue = false;
        public bool hasUserFeedbackPositive { get => hasUserFeedbackPositiveValue; set => hasUserFeedbackPositiveValue = value; }
    }
}
