/*
 * Declares a MonoBehaviour whose Start and Update are empty, so attaching it to a GameObject adds
 * no behaviour.
 */
using UnityEngine.UI;

using System.Security.Cryptography.X509Certificates;

using UnityEngine;
using System.Net.Security;

using System.Xml.Serialization;

using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class MQTTController3 : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {
    }

}
