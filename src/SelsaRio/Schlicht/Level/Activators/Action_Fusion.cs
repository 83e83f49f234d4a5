using SelsaRio.Schlicht.Mechanics;
using UnityEngine;
using SelsaRio.Schlicht.Menu;

namespace SelsaRio.Schlicht.Level.Activators
{

    /// <summary>
    /// This class represents a fusion action that handles changes
    /// between white streams and black streams.
    /// Additionally, this trigger leads to the next level
    /// </summary>
    public class Action_Fusion : Action_Base
    {
        public GameObject blackVortex;

        //Reference for animation in scene
        public GameObject whiteVortex;
        public StreamMechanic[] allStreams;//References for colliders in scene

        // exploder particle system of connection object
        public GameObject exploder;
        public GameObject WorldOverText;

        /// <summary>
        /// Color of connection object
        /// </summary>
        public GameObject colorBlob;

        //Rotation in Editor to match with black and white stream.
        public int blackRotation = 75, whiteRotation = 255;

        //Material for the connection blob
        private Material M_ColorBlob;


        /// <summary>
        /// get material of blob
        /// </summary>
        public void Start()
        {
            M_ColorBlob = colorBlob.GetComponent<MeshRenderer>().material;
        }


        /// <summary>
        /// stop all streams
        /// start animations for scaling and speeding up the dissolve shader
        /// play a screen transition animation (white flash)
        /// load next level
        /// </summary>
        public override void Stop_Action()
        {
            for (int i = 0; i < allStreams.Length; i++)
            {
                //stop mech
                allStreams[i].StopStream();
            }

            // The scale tween runs 4.2 seconds, which ends before the 6 second delay in
            // DelayLoadNew, so the blob finishes growing before the next level loads.
            iTween.ScaleTo(colorBlob, iTween.Hash(
                "scale", new Vector3(0.6f, 0.6f, 2f),
                "easetype", iTween.EaseType.linear,
                "time", 4.2f));

            // The blob's mask speed is read at the moment of the call, so the tween starts from
            // whatever value the shader holds and reaches 30 after 2 seconds.
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", M_ColorBlob.GetFloat("_MaskSpeedV"),
                "to", 30,
                "time", 2f,
                "onupdatetarget", gameObject,
                "onupdate", "animspeedTween",
                "easetype", iTween.EaseType.easeOutQuad));

            WorldOverText.SetActive(true);

            // Setting the wave height to 5 overrides whatever the Start and Stop handlers have
            // added or subtracted up to this point.
            M_ColorBlob.SetFloat("_WaveHeight", 5);

            StartCoroutine(DelayLoadNew());

        }


        /// <summary>
        /// A dissolve shader is used for the transition
        /// effect between the reflection speeds that
        /// are here implemented.
        /// 
        /// This function represents the animation function
        /// that tweens the speed to accelerate
        /// </summary>
        /// <param name="_value">This is the time value from iTween</param>
        private void animspeedTween(float _value)
        {
            // iTween passes the tweened value here.
            M_ColorBlob.SetFloat("_MaskSpeedV", _value);
        }


        


        /// <summary>
        /// Load the next world / scene
        /// </summary>
        public System.Collections.IEnumerator DelayLoadNew()
        {
            // The 6 second wait gives the scale, speed tween and world-over text time to play
            // before the scene changes.
            yield return new WaitForSeconds(6f);
            Bootstraper.Instance.WorldOrder.LoadNextLevel();
        }


        /* fusion handling function */
        public override void BlackStart()
        {
            base.BlackStart();
            blackVortex.GetComponent<Rotator>().enabled = true;
            // Each active stream lowers the wave height by 2 and each stop raises it by 2, so the
            // height only returns to its start value when starts and stops are paired.
            M_ColorBlob.SetFloat("_WaveHeight", M_ColorBlob.GetFloat("_WaveHeight") - 2);
        }

        public override void BlackStop()
        {
            base.BlackStop();
            blackVortex.GetComponent<Rotator>().enabled = false;
            // The spinning vortex is turned back to its editor angle over 1.4 seconds so it lines
            // up with the black stream again.
            iTween.RotateTo(blackVortex, new Vector3(0, 0, blackRotation), 1.4f);
            M_ColorBlob.SetFloat("_WaveHeight", M_ColorBlob.GetFloat("_WaveHeight") + 2);
        }

        public override void WhiteStart()
        {
            base.WhiteStart();
            whiteVortex.GetComponent<Rotator>().enabled = true;
            M_ColorBlob.SetFloat("_WaveHeight", M_ColorBlob.GetFloat("_WaveHeight") - 2);
        }

        public override void WhiteStop()
        {
            base.WhiteStop();
            whiteVortex.GetComponent<Rotator>().enabled = false;
            // The white vortex is turned back to its own editor angle, 255 by default, to match
            // the white stream.
            iTween.RotateTo(whiteVortex, new Vector3(0, 0, whiteRotation), 1.4f);
            M_ColorBlob.SetFloat("_WaveHeight", M_ColorBlob.GetFloat("_WaveHeight") + 2);

        }
    }
}
