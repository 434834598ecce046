/*
 * Enumerations shared by the app for experience level, media kinds and file kinds.
 */
using Mirora.R3D;
using UnityEngine;

public enum ExperienceLevels{
	Novice,
	Expert
}

public enum TelravelMediaTypes
{
	OBJECTS,
	OBJECTS_TO,
	OBJECTS_WITH,
	IMAGES,
	VIDEOS,
	AUDIOS,
	TEXTS
}

public enum FileType {
	AUDIO,
	IMAGE,
	VIDEO
	}

public enum MediaTypes {
	TEXT,
	IMAGE,
	AUDIO,
	VIDEO,
	DOCUMENT,
	MODEL
	}
