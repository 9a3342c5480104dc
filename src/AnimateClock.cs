/*
 * Drives a clock of tiles under the first child's Activators node: it relabels and turns the tiles
 * for the local player's seat, resets their masks, plays a scale-in tween and later reveals the
 * mask faces. Start runs CheckAndChangeTags, CheckMode and AnimateTiles in that order once
 * ARGameManager.instance exists, and Update lets inspector flags rerun those steps. The tile names
 * written during relabeling are what CheckMode and ShowClock look up as "6" and "12", so
 * relabeling must come first.
 */
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class AnimateClock : MonoBehaviour {
    /// <summary>
    /// Holds the running tile animation; AnimateTiles replaces it on each call and its OnComplete
    /// sets it back to null.
    /// </summary>
    Sequence sequence;
    /// <summary>
    /// Duration in seconds of each tile tween in AnimateTiles, also used as the delay for the
    /// delayed tiles.
    /// </summary>
    float speed = 0.2f;
    public int k = 1;
    /// <summary>
    /// Inspector triggers: Update clears each flag on the frame it sees it, so setting one runs its
    /// action once.
    /// </summary>
    public bool animate;
    public bool showClock;
    public bool checkClock;

    void Start() {
        if (ARGameManager.instance != null) {
            CheckAndChangeTags();
            CheckMode();
            AnimateTiles();
        }
    }

    void Update() {
        if (animate) {
            animate = false;
            CheckMode();
            AnimateTiles();
        }
        if (checkClock) {
            checkClock = false;
            CheckMode();
        }
        if (showClock) {
            showClock = false;
            ShowClock();
        }
    }

    public void AnimateTiles() {
        sequence = DOTween.Sequence();
        Transform activators = transform.GetChild(0).Find("Activators");

        // The tile at child index 6 starts the sequence; the rest are joined to it.
        sequence.Append(activators.GetChild(6).DOScale(0.35f, speed).SetEase(Ease.Linear));

        // This local k shadows the field and grows by 2, so i - k walks downward: i=7 pairs with
        // 5, 8 with 4, 9 with 3, 10 with 2 and 11 with 1.
        int k = 2;
        for (int i = 7; i < 12; i++) {
            // Tiles 7 to 11 carry a delay of speed; their partners 5 to 1 have none.
            sequence.Join(activators.GetChild(i).DOScale(0.35f, speed).SetEase(Ease.Linear).SetDelay(speed));
            sequence.Join(activators.GetChild(i - k).DOScale(0.35f, speed).SetEase(Ease.Linear));
            k += 2;
        }
        // Index 0 gets the same delay but a fixed 0.1 s duration.
        sequence.Join(activators.GetChild(0).DOScale(0.35f, .1f).SetEase(Ease.Linear).SetDelay(speed));
        
        sequence.OnComplete(() => {
            sequence = null;
        });
    }

    public void CheckMode() {
        Transform activators = transform.GetChild(0).Find("Activators");
        
        foreach (Transform child in activators) {
            // Masks are enabled but collapsed to zero scale, so ShowClock can grow them to 1.
            child.Find("Mask").gameObject.SetActive(true);
            child.Find("Mask").localScale = Vector3.zero;
            // Matched by name rather than index, so after relabeling the start marker sits on
            // whichever tile now carries "6".
            if (!child.name.Equals("6")) {
                child.Find("StartMask").gameObject.SetActive(false);
            } else {
                child.Find("StartMask").gameObject.SetActive(true);
                child.Find("StartMask").localScale = new Vector3(0.6f, 0.6f, 0.6f);
            }
            if (ARGameManager.instance.ARGameMode == ARGameManager.GameMode.DEFUSE) {
                GameObject go = child.Find("Defuse").gameObject;
                if (go.activeSelf) {
                    go.SetActive(false);
                }
            }
        }
    }

    internal void CheckAndChangeTags() {
        Transform activadores = transform.GetChild(0).Find("Activators");
        // Label for each activator by child index with 12 first; the server and single player keep
        // this order unchanged.
        int[] tempOrdem = new int[12] { 12, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        int[] ordem = tempOrdem;

        Transform t = transform.GetChild(0).Find("PickUpAndDrop").GetChild(0);

        // Only multiplayer peers that are not the server rotate the labels; CLIENT mode shifts by
        // six places and turns Next, Arrows and the first PickUpAndDrop child by 180 degrees.
        if (ARGameManager.instance.isMultiPlayerMode && !ARGameManager.instance.isServer) {
            Transform ponteirosFundo = transform.GetChild(0).Find("Arrows");
            if (ARGameManager.instance.multiPlayerGameMode == ARGameManager.MultiPlayerGameMode.CLIENT) {
                ordem = ARGameManager.instance.Rotate(tempOrdem, 6);
                transform.Find("Next").transform.localRotation = Quaternion.Euler(90, 180, 0);
                ponteirosFundo.transform.localRotation = Quaternion.Euler(0, 0, 180);
                t.transform.localRotation = Quaternion.Euler(0, 180, 0);

            } else {
                // Otherwise the pipeline index picks the seat: 1, 2 and 3 shift by 3, 6 and 9
                // places with 90, 180 and 270 degree turns; any other index keeps the default
                // order and no turn.
                switch (CustomNetworkManager.instance.pipeline.index) {
                    case 1:
                        ordem = ARGameManager.instance.Rotate(tempOrdem, 3);
                        transform.Find("Next").transform.localRotation = Quaternion.Euler(90, -90, 0);
                        ponteirosFundo.transform.localRotation = Quaternion.Euler(0, 0, 90);
                        t.transform.localRotation = Quaternion.Euler(0, 90, 0);
                        break;

                    case 2:
                        ordem = ARGameManager.instance.Rotate(tempOrdem, 6);
                        transform.Find("Next").transform.localRotation = Quaternion.Euler(90, -180, 0);
                        ponteirosFundo.transform.localRotation = Quaternion.Euler(0, 0, 180);
                        t.transform.localRotation = Quaternion.Euler(0, 180, 0);
                        break;

                    case 3:
                        ordem = ARGameManager.instance.Rotate(tempOrdem, 9);
                        transform.Find("Next").transform.localRotation = Quaternion.Euler(90, -270, 0);
                        ponteirosFundo.transform.localRotation = Quaternion.Euler(0, 0, 270);
                        t.transform.localRotation = Quaternion.Euler(0, 270, 0);
                        break;
                }
            }
            // Activators are paired with ordem in child order, so more than twelve children would
            // index past the end of ordem.
            int contaAtivos = 0;
            foreach (Transform activator in activadores) {
                // Label 12 maps to sprite 0: label 12 uses sprites[0], label 3 uses sprites[3].
                int ordemAtual = (ordem[contaAtivos] == 12 ? 0 : ordem[contaAtivos]);
                // Unity throws when assigning an undefined tag, so tags "1" to "12" must exist in
                // the project.
                activator.tag = ordem[contaAtivos].ToString();
                activator.name = ordem[contaAtivos].ToString();
                activator.Find("Mask").GetComponent<SpriteRenderer>().sprite = ARGameManager.instance.sprites[ordemAtual];
                activator.Find("Mask").GetComponent<SpriteMask>().sprite = ARGameManager.instance.sprites[ordemAtual];
                contaAtivos++;
                Vector3 rotationAtual = activator.Find("Mask").localRotation.eulerAngles;
                Vector3 rotation = rotationAtual;
                // Each mask is turned by the same angle as its board, added to its current z
                // rotation.
                if (ARGameManager.instance.multiPlayerGameMode == ARGameManager.MultiPlayerGameMode.CLIENT) {
                    rotation = new Vector3(0, 0, rotationAtual.z + 180);
                } else {
                    switch (CustomNetworkManager.instance.pipeline.index) {
                        case 1:
                            rotation = new Vector3(0, 0, rotationAtual.z + 90);
                            break;

                        case 2:
                            rotation = new Vector3(0, 0, rotationAtual.z + 180);
                            break;

                        case 3:
                            rotation = new Vector3(0, 0, rotationAtual.z + 270);
                            break;
                    }
                }
                activator.Find("Mask").transform.DOLocalRotate(rotation, 0.1f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
            }

        }
        // Stored on every peer; for the server and single player it is the default order.
        ARGameManager.instance.order = ordem;
    }

    public void ShowClock() {
        Transform activators = transform.GetChild(0).Find("Activators");
        Sequence s = DOTween.Sequence();
        // Shrinks the start marker on tile "6" over 0.25 s, then the callback deactivates it.
        s.Append(activators.Find("6").Find("StartMask").DOScale(0f, 0.25f).SetEase(Ease.Linear));
        s.AppendCallback(() => {
            activators.Find("6").Find("StartMask").gameObject.SetActive(false);
        });
        // DEFUSE reveals no masks, RESTORE_TIME reveals only tiles "6" and "12", and other modes
        // grow every tile's mask to scale 1.
        if (ARGameManager.instance.ARGameMode != ARGameManager.GameMode.DEFUSE) {
            foreach (Transform child in activators) {
                if (ARGameManager.instance.ARGameMode == ARGameManager.GameMode.RESTORE_TIME) {
                    if (child.name.Equals("6") || child.name.Equals("12")) {
                        s.Join(child.Find("Mask").DOScale(1f, 0.25f).SetEase(Ease.Linear));
                    }
                } else {
                    s.Join(child.Find("Mask").DOScale(1f, 0.25f).SetEase(Ease.Linear));
                }
            }
        }
    }
}
