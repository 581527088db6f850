global using The_Flock;
