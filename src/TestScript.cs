using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;

[Serializable]
public class TestScript : MonoBehaviour
{
    public PacketMaker packetMaker;
    public Image image;
    public string imageUrl = "https://game-server.example/test.png";

    private void Start()
    {
        StartCoroutine(setImage(imageUrl));
    }

    IEnumerator setImage(string url)
    {
        using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(url))
        {
            yield return webRequest.SendWebRequest();
            if (webRequest.result != UnityWebRequest.Result.Success) {
                Debug.LogError(webRequest.error);
            }
            else {
                Texture2D texture = DownloadHandlerTexture.GetContent(webRequest);
                // The pivot is centred and the sprite uses 100 pixels per unit.
                image.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);

                // Resize the container so that the image maintains standard ratio and fits within the given region
                image.rectTransform.sizeDelta = this.resizeImage(texture, new Rect(0.0f, 0.0f, 200, 100));

            }
        }
    }

    // Resizes the image for the max container size and proportion
    public Vector2 resizeImage(Texture2D texture, Rect container) {
        // Get the ratio of the new and old image
        float ratio = (float)texture.height / (float)texture.width;
        Debug.Log(ratio);

        // Get the image width, but no larger than the container width
        float width = (texture.width < container.width) ? (float)texture.width : container.width;

        // Get the height that keeps the ratio
        float height = ratio * width;

        // Width is capped at the container but height is not. Example: a 400×300 texture in a
        // 200×100 container gives ratio 0.75, width 200 and height 150, which is taller than the
        // container.
        return new Vector2(width, height);
    }

    public void SignInA()
    {
        // Payload fields are joined with '&'. Longer payloads below also nest '|' and ',' as inner
        // separators.
        packetMaker.makePacket(PacketType.SignIn, "a&a");
    }
    public void SignInB()
    {
        packetMaker.makePacket(PacketType.SignIn, "b&b");
    }
    public void SignInC()
    {
        packetMaker.makePacket(PacketType.SignIn, "c&c");
    }
    public void QuickMatch()
    {
        packetMaker.makePacket(PacketType.FindFirstRoom, "8&0");
    }

    public void StartGame()
    {
        // The queue is first in, first out, so StartRoom is sent before UpdateGameInfo.
        packetMaker.makePacket(PacketType.StartRoom, "8&0");
        string info = "Dark&21&Light&22|23";
        packetMaker.makePacket(PacketType.UpdateGameInfo, info);
    }

    public void EndGame()
    {
        packetMaker.makePacket(PacketType.RecordGameEvent, "EOGROUNDS&0&10");
        packetMaker.makePacket(PacketType.RecordGameEvent, "EOGTRIAL&0&21,10|22,10|23,10");
        packetMaker.makePacket(PacketType.RecordGameEvent, "EOGENERGY&0&21,10|22,10|23,10");
        // FINISH is queued last so it reaches the server after the end-of-game records.
        packetMaker.makePacket(PacketType.RecordGameEvent, "FINISH&1&");
    }

    public void TestCopy()
    {
    }
}
