/*
 * Builds a trapdoor obstacle from sections of four rows, each four doors wide and 2 units deep.
 * Init picks a section count from the difficulty and reports a length of 8 per section. Each
 * section adds walls, picks a random Layout, turns its grid of directions into coloured door
 * types, and places each door rotated and offset by its direction. Each door gets a FixedUpdate
 * callback that swings it from its colour's fall curve on a shared clock. The callback disables
 * the door's collider while it is open and raises a splash flag, which Update turns into sounds
 * near the duck.
 */
using UnityEngine;
using System;
using Mivoza;

namespace RunningBeginnerTraining
{
    public class TrapDoorObsctacle : Obstacle
    {
        [Serializable]
        public class Layout
        {
            public Row[] rows;

            public ColourRow[] GetColourRows()
            {
                // There are always four rows. Unset fields default to UpBlue, the first enum
                // member, so any row missing from the layout becomes four UpBlue doors.
                var colouredRows = new ColourRow[] { new(), new(), new(), new() };

                RandomiseColours(colouredRows);

                // Horizontal pairing makes a door pointing right force its right-hand neighbour to
                // point left in the opposite colour. Columns are checked left to right. For
                // example, left RightRed makes leftCentre LeftBlue, which overwrites whatever
                // leftCentre rolled. A right column pointing right has no neighbour and is left as
                // it is.
                for (var i = 0; i < colouredRows.Length; i++)
                {
                    if (colouredRows[i].left == Type.RightRed)
                    {
                        colouredRows[i].leftCentre = Type.LeftBlue;
                    }
                    if (colouredRows[i].leftCentre == Type.RightRed)
                    {
                        colouredRows[i].rightCentre = Type.LeftBlue;
                    }
                    if (colouredRows[i].rightCentre == Type.RightRed)
                    {
                        colouredRows[i].right = Type.LeftBlue;
                    }

                    if (colouredRows[i].left == Type.RightBlue)
                    {
                        colouredRows[i].leftCentre = Type.LeftRed;
                    }
                    if (colouredRows[i].leftCentre == Type.RightBlue)
                    {
                        colouredRows[i].rightCentre = Type.LeftRed;
                    }
                    if (colouredRows[i].rightCentre == Type.RightBlue)
                    {
                        colouredRows[i].right = Type.LeftRed;
                    }
                }

                // Vertical pairing gives each door pointing down a partner in the next row that
                // points up in the opposite colour. Row 3 has no next row. This pass runs after
                // horizontal pairing, so it can overwrite a horizontal partner.
                for (var i = 0; i < 3; i++)
                {
                    if (colouredRows[i].left == Type.DownRed)
                    {
                        colouredRows[i + 1].left = Type.UpBlue;
                    }
                    if (colouredRows[i].leftCentre == Type.DownRed)
                    {
                        colouredRows[i + 1].leftCentre = Type.UpBlue;
                    }
                    if (colouredRows[i].rightCentre == Type.DownRed)
                    {
                        colouredRows[i + 1].rightCentre = Type.UpBlue;
                    }
                    if (colouredRows[i].right == Type.DownRed)
                    {
                        colouredRows[i + 1].right = Type.UpBlue;
                    }

                    if (colouredRows[i].left == Type.DownBlue)
                    {
                        colouredRows[i + 1].left = Type.UpRed;
                    }
                    if (colouredRows[i].leftCentre == Type.DownBlue)
                    {
                        colouredRows[i + 1].leftCentre = Type.UpRed;
                    }
                    if (colouredRows[i].rightCentre == Type.DownBlue)
                    {
                        colouredRows[i + 1].rightCentre = Type.UpRed;
                    }
                    if (colouredRows[i].right == Type.DownBlue)
                    {
                        colouredRows[i + 1].right = Type.UpRed;
                    }
                }

                return colouredRows;
            }

            /// <summary>
            /// Each cell keeps the layout's direction and gets a random colour. rows must have at
            /// most four entries or output is indexed past its end.
            /// </summary>
            private void RandomiseColours(ColourRow[] output)
            {
                for (var i = 0; i < rows.Length; i++)
                {
                    if (rows[i].left == Direction.Up)
                    {
                        output[i].left = new[] { Type.UpBlue, Type.UpRed }.Random();
                    }
                    if (rows[i].left == Direction.Right)
                    {
                        output[i].left = new[] { Type.RightBlue, Type.RightRed }.Random();
                    }
                    if (rows[i].left == Direction.Down)
                    {
                        output[i].left = new[] { Type.DownBlue, Type.DownRed }.Random();
                    }
                    if (rows[i].left == Direction.Left)
                    {
                        output[i].left = new[] { Type.LeftBlue, Type.LeftRed }.Random();
                    }

                    if (rows[i].leftCentre == Direction.Up)
                    {
                        output[i].leftCentre = new[] { Type.UpBlue, Type.UpRed }.Random();
                    }
                    if (rows[i].leftCentre == Direction.Right)
                    {
                        output[i].leftCentre = new[] { Type.RightBlue, Type.RightRed }.Random();
                    }
                    if (rows[i].leftCentre == Direction.Down)
                    {
                        output[i].leftCentre = new[] { Type.DownBlue, Type.DownRed }.Random();
                    }
                    if (rows[i].leftCentre == Direction.Left)
                    {
                        output[i].leftCentre = new[] { Type.LeftBlue, Type.LeftRed }.Random();
                    }

                    if (rows[i].rightCentre == Direction.Up)
                    {
                        output[i].rightCentre = new[] { Type.UpBlue, Type.UpRed }.Random();
                    }
                    if (rows[i].rightCentre == Direction.Right)
                    {
                        output[i].rightCentre = new[] { Type.RightBlue, Type.RightRed }.Random();
                    }
                    if (rows[i].rightCentre == Direction.Down)
                    {
                        output[i].rightCentre = new[] { Type.DownBlue, Type.DownRed }.Random();
                    }
                    if (rows[i].rightCentre == Direction.Left)
                    {
                        output[i].rightCentre = new[] { Type.LeftBlue, Type.LeftRed }.Random();
                    }

                    if (rows[i].right == Direction.Up)
                    {
                        output[i].right = new[] { Type.UpBlue, Type.UpRed }.Random();
                    }
                    if (rows[i].right == Direction.Right)
                    {
                        output[i].right = new[] { Type.RightBlue, Type.RightRed }.Random();
                    }
                    if (rows[i].right == Direction.Down)
                    {
                        output[i].right = new[] { Type.DownBlue, Type.DownRed }.Random();
                    }
                    if (rows[i].right == Direction.Left)
                    {
                        output[i].right = new[] { Type.LeftBlue, Type.LeftRed }.Random();
                    }
                }
            }
        }

        /// <summary>
        /// Each value joins a direction with a colour. The colour chooses the prefab and fall
        /// curve, and the direction chooses the yaw and hinge offset.
        /// </summary>
        public enum Type
        {
            UpBlue, DownBlue, LeftBlue, RightBlue,
            UpRed, DownRed, LeftRed, RightRed,
        }

        public enum Direction
        {
            Up, Down, Left, Right
        }

        public class ColourRow
        {
            public Type left, leftCentre, rightCentre, right;
        }

        /// <summary>
        /// A Row is the editable form of one row, giving the directions of its columns from left to
        /// right.
        /// </summary>
        [Serializable]
        public class Row
        {
            public Direction left, leftCentre, rightCentre, right;

            private Color GetColourLeft() => GetColor(left);
            private Color GetColourLeftCentre() => GetColor(leftCentre);
            private Color GetColourRightCentre() => GetColor(rightCentre);
            private Color GetColourRight() => GetColor(right);

            /// <summary>
            /// Any value outside the four directions throws.
            /// </summary>
            private Color GetColor(Direction direction) => direction switch
            {
                Direction.Up => Color.red,
                Direction.Right => Color.cyan,
                Direction.Down => new Color(1, 0.5f, 0),
                Direction.Left => Color.blue,
                _ => throw new System.ArgumentOutOfRangeException(nameof(direction), direction, null)
            };
        }

        /// <summary>
        /// AddSection picks one of these at random, so the array must not be empty.
        /// </summary>
        public Layout[] layouts;

        public GameObject redTrapdoorPrefab, blueTrapdoorPrefab, sectionWallsPrefab;

        private float difficulty;
        /// <summary>
        /// This is the local z of the next row. It keeps growing across sections so they sit back
        /// to back, and Update uses it as the length to scan for splashes.
        /// </summary>
        private int z;

        public AudioClip splash;
        public AnimationCurve fallCurveBlue, fallCurveRed;

        /// <summary>
        /// FixedUpdate callbacks set this and Update clears it, so any number of doors opening
        /// between frames leads to a single round of splashes.
        /// </summary>
        private bool playTrapdoorSound;

        public override void Init(float difficulty, out float length)
        {
            this.difficulty = difficulty;

            var count = difficulty.Lerp(1, 4 + UnityEngine.Random.value).RoundToInt();

            // Each section advances z by four rows of 2, which is 8 units.
            length = count * 8;

            for (var i = 0; i < count; i++)
            {
                AddSection();
            }
        }

        private void AddSection()
        {
            var wallInstance = Instantiate(sectionWallsPrefab, transform, false);

            // The walls go at the section's starting z, before the rows advance it.
            wallInstance.transform.position = transform.position + new Vector3(0, 0, z);

            var layoutColours = layouts.Random().GetColourRows();

            foreach (var rows in layoutColours)
            {
                // The columns sit at local x -3, -1, 1 and 3.
                CreateTrapdoor(rows.left, -3);
                CreateTrapdoor(rows.leftCentre, -1);
                CreateTrapdoor(rows.rightCentre, 1);
                CreateTrapdoor(rows.right, 3);

                z += 2;
            }
        }

        private void CreateTrapdoor(Type type, int x)
        {
            var red = type is Type.RightRed or Type.DownRed or Type.LeftRed or Type.UpRed;
            var prefab = red ? redTrapdoorPrefab : blueTrapdoorPrefab;

            var trapdoor = Instantiate(prefab, transform, false);
            trapdoor.transform.eulerAngles = Vector3.up * TypeToAngle(type);
            // For example, a RightRed door at x -3 and z 0 lands at (-2, -0.2, 1) with a yaw of
            // 270.
            trapdoor.transform.localPosition = new Vector3(x, -0.2f, z) + TypeToOffset(type);


            // The coin is parented to the trapdoor.
            TrainingCoin.Create(new Vector3(0,0.5f,1), trapdoor.transform, -1, 1);


            // Speed is in fall-curve cycles per second, so 0.25 repeats every 4 seconds.
            var speed = difficulty.Lerp(0.2f, 0.4f);

            var collider = trapdoor.GetComponentInChildren<Collider>();

            // Each door's closure captures its own dropped flag, so every door detects its opening
            // separately.
            var dropped = false;

            trapdoor.FixedUpdate(() =>
            {
                // Doors stop moving while the duck is dead.
                if (DuckControl.instance.dead)
                {
                    return;
                }

                var eulerAngles = trapdoor.GetComponent<TrapDoor>().trapDoorRotationObject.transform.eulerAngles;
                // The phase comes from fixedTime, so doors of the same colour in this obstacle
                // move in step. For example, fixedTime 7 at speed 0.25 gives phase 0.75, and the
                // curve value times 90 gives the tilt in degrees.
                eulerAngles.x = (red ? fallCurveRed : fallCurveBlue).Evaluate(Time.fixedTime * speed % 1) * 90;
                // The door is solid only when it is nearly shut, under 1 degree.
                collider.enabled = eulerAngles.x < 1;
                trapdoor.GetComponent<TrapDoor>().trapDoorRotationObject.transform.eulerAngles = eulerAngles;


                // The particles and splash flag fire once when the tilt passes 60 degrees. They
                // re-arm only after the tilt drops back below 60.
                if (eulerAngles.x > 60 && !dropped)
                {
                    dropped = true;
                    trapdoor.GetComponentInChildren<ParticleSystem>().Play();

                    playTrapdoorSound = true;
                }
                if (eulerAngles.x < 60 && dropped)
                {
                    dropped = false;
                }
            });
        }

        void Update()
        {
            if (playTrapdoorSound)
            {
                // This samples points every 2 units from 2 up to z, whichever door opened. Every
                // sample within 10 units of the duck plays a clip, so one opening can play several
                // clips, each louder the closer the sample is.
                for (int i = 2; i < z; i += 2)
                {
                    var p = transform.position + Vector3.forward * i;
                    var distance = Vector3.Distance(DuckControl.instance.rigidbody.position, p);
                    if (distance < 10)
                    {
                        SFX.PlayClip(new SFX.Clip()
                        {
                            clip = splash,
                            volume = distance.InverseLerp(10, 3).Lerp(0, 0.5f),
                            pitch = UnityEngine.Random.Range(0.8f,1.2f)
                        });
                    }
                }

                playTrapdoorSound = false;
            }
        }

        /// <summary>
        /// Up gives a yaw of 0, Right 270 and Down 180. Left, and anything else, gives 90.
        /// </summary>
        private float TypeToAngle(Type type)
        {
            if (type is Type.UpBlue or Type.UpRed)
            {
                return 0;
            } 
            if (type is Type.RightBlue or Type.RightRed)
            {
                return 270;
            } 
            if (type is Type.DownBlue or Type.DownRed)
            {
                return 180;
            } 
            return 90;
        }


        /// <summary>
        /// This hinge offset matches the yaw from TypeToAngle, and Left falls through to the last
        /// case.
        /// </summary>
        private Vector3 TypeToOffset(Type type)
        {
            if (type is Type.UpBlue or Type.UpRed)
            {
                return new Vector3(0, 0,0);
            }
            if (type is Type.RightBlue or Type.RightRed)
            {
                return new Vector3(1, 0, 1);
            }
            if (type is Type.DownBlue or Type.DownRed)
            {
                return new Vector3(0, 0, 2);
            }
            return new Vector3(-1, 0, 1);
        }
    }
}
