/*
 * Plain [Serializable] classes that carry an array of user connections and a list of image name
 * and caption pairs.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class ConnectionsWithAnotations
{
    public Connections[] connections;
}


[Serializable]
public class Connections
{
    public string type;
    public string fullName;
    public int userId;
}


[Serializable]
public class ImageCaptionsCollection
{
    public List<ImageCaption> ImageCaptions;
}

[Serializable]
public class ImageCaption
{
    /// <summary>
    /// The caption belongs to the image with this name.
    /// </summary>
    public string name;
    public string caption;
}
