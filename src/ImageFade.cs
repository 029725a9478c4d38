using UnityEngine;
using UnityEngine.UI;

public class ImageFade : MonoBehaviour
{
    Image m_image = null;
    /// <summary>
    /// Starts above 1, so the image looks fully opaque for about 2 s, then fades over 1 s and
    /// destroys itself.
    /// </summary>
    float m_alpha = 3;
    // Use this for initialization
    void Start()
    {
        m_image = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        m_alpha -= Time.unscaledDeltaTime;
        m_image.color = new Color(1, 1, 1, m_alpha);
        if (m_alpha < 0)
        {
            Destroy(gameObject);
        }
    }
}
