/*
 * Makes a grip that breaks apart while it is held. heldTime advances only while the grip is held
 * and is never reset, and each whole second selects the next of three pieces. The selected piece
 * wobbles for 0.6 s and then falls and fades out. The third piece also wobbles the grip's
 * rigidbody, and its drop releases the duck and destroys the grip.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

namespace ClimbingBeginner.Grippables
{
    public class CrumblingGrippable : Grippable
    {
        public Color fadeOutColor = Color.white;
        public Transform[] pieces = new Transform[3];
        
        private Transform shakingPiece => pieces[shakingPieceIndex];

        private float heldTime;
        private int shakingPieceIndex;
        
        private Rigidbody2D gripRb;

        private List<int> droppedPieces;
        
        protected override void Start()
        {
            base.Start();
            heldTime = 0f;
            shakingPieceIndex = 0;
            gripRb = GetComponent<Rigidbody2D>();
            droppedPieces = new List<int>();
        }
        public override void OnGripExit()
        {
            base.OnGripExit();
            gripRb.MoveRotation(0f);
        }

        protected override void UpdateGripped()
        {
            base.UpdateGripped();
            
            // For example, heldTime 1.3 selects piece 1. Once a piece has dropped, the rest of its
            // second only advances the clock.
            shakingPieceIndex = (int)Mathf.Floor(heldTime);

            if (droppedPieces.Contains(shakingPieceIndex))
            {
                heldTime += Time.deltaTime;
                return;
            }

            if (shakingPieceIndex == 2) 
                gripRb.MoveRotation(CalculateShakingPieceZRotation());

            shakingPiece.localRotation = Quaternion.Euler(Vector3.forward * CalculateShakingPieceZRotation());

            if (heldTime - shakingPieceIndex >= 0.6f)
            {
                StartPieceDrop();
            }
            
            heldTime += Time.deltaTime;
        }

        private float CalculateShakingPieceZRotation()
        {
            float pieceTimeElapsed = heldTime - shakingPieceIndex;
            // This gives a 5-degree swing at 5 cycles per second, so three full wobbles fit in the
            // 0.6 s window before the piece drops.
            return pieceTimeElapsed < 0.6f 
                ? 5f * Mathf.Sin(10f * Mathf.PI * pieceTimeElapsed) 
                : 0f;
        }

        private void StartPieceDrop()
        {
            droppedPieces.Add(shakingPieceIndex);
            // Only the last piece ends the grip; the first two drop while the duck keeps holding.
            if (shakingPieceIndex == 2)
            {
                ClimbingBeginnerDuck.instance.RemoveGrip();
                Destroy(gameObject);
            }

            Transform piece = shakingPiece;
            Material pieceMaterial = piece.GetComponent<MeshRenderer>().material;

            Vector3 initialPiecePosition = piece.localPosition;
            Color initialPieceColor = pieceMaterial.color;

            Co.Animate(0.4f, f =>
            {
                // The fall grows with the square of progress and reaches 2 units at the end. The
                // fade maps progress 0.5..1 onto 0..1, so the colour changes only in the second
                // half.
                piece.localPosition = initialPiecePosition + (Vector3.down * 2 * Mathf.Pow(f, 2));

                if (f >= 0.5f)
                {
                    pieceMaterial.color = ((2 * f) - 1).Lerp(initialPieceColor, fadeOutColor);
                }
            }, Co.Ease.Linear).Then(() => Destroy(piece.gameObject));
        }
    }
}
