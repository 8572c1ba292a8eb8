/*
 * Turns the puppet about its local Y axis toward a target angle. Every three seconds it picks a
 * random target from TargetsPositionY, unless a listen pose is active. The Move methods only set
 * the target and isRotating, and Update then eases the rotation there. ListenStart holds the
 * listen angle by blocking random moves until ListenStop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PuppetManager : MonoBehaviour {

    public List<float> TargetsPositionY;
    public float DefaultPosition = 0;
    private bool isRotating = false;
    private bool isListening = false;

    private float targetPositionY = 0f;
    private const float moveEverySeconds = 3f;

    void Start() {
        StartCoroutine(RandomMoveLoop());
    }

    void Update() {
        if (isRotating) {

            // Each step is the remaining signed angle times deltaTime, so the turn slows near the
            // target: a 90 degree gap at 0.02 s per frame turns 1.8 degrees.
            float rotDifference = CalcShortestRot(gameObject.transform.localEulerAngles.y, targetPositionY);

            if (Math.Abs(rotDifference) < 2) {
                isRotating = false;
            }
            else if (rotDifference > 0) {
                gameObject.transform.Rotate(0, rotDifference * Time.deltaTime, 0);
            }
            else {
                gameObject.transform.Rotate(0, rotDifference * Time.deltaTime, 0);
            }
        }
    }

    /// <summary>
    /// Returns the shorter turn, positive or negative; negative angles are first lifted into
    /// 0..360. From 350 to 10 gives left 20 and right 340, so 20; from 10 to 350 gives left 340 and
    /// right 20, so -20.
    /// </summary>
    private float CalcShortestRot(float from, float to) {

        if (from < 0) from += 360f;
        if (to < 0) to += 360f;

        if (from == to || (from == 0f && to == 360f) || (from == 360 && to == 0)) {
            return 0;
        }

        float left = 360 - from + to;
        float right = from - to;

        if (from < to) {
            if (to > 0) {
                left = to - from;
                right = 360 - to + from;
            }
            else {
                left = 360 - to + from;
                right = to - from;
            }
        }
        return left <= right ? left : right * -1;
    }

    private IEnumerator RandomMoveLoop() {
        while (true) {
            if (!isListening) {
                MoveToRandom();
            }
            yield return new WaitForSeconds(moveEverySeconds);
        }
    }

    public void MoveToRandom() {
        if (TargetsPositionY.Count == 0) {
            return;
        }
        // The int overload excludes the upper bound, so the index stays within 0..Count-1.
        int randomIndex = UnityEngine.Random.Range(0, TargetsPositionY.Count);
        targetPositionY = TargetsPositionY[randomIndex];
        isRotating = true;
    }

    public void MoveToDefault() {
        targetPositionY = DefaultPosition;
        isRotating = true;
    }

    public void MoveToListenPosition() {
        targetPositionY = 310;
        isRotating = true;
        isListening = true;
    }

    public void ListenStart() {

        MoveToListenPosition();
    }

    public void ListenStop() {
        isListening = false;
    }
}
